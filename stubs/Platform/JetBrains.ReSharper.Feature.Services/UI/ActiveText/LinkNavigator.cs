// Stand-in for the IDE's active text (JetBrains.ReSharper.Feature.Services.UI.ActiveText.LinkNavigator): goes to what a
// link in a text (a stack frame's file or member) names. Plain: holds nothing.
namespace JetBrains.ReSharper.Feature.Services.UI.ActiveText
{
  public class LinkNavigator
  {
  }
}
