// Stand-in for the IDE's active text (JetBrains.ReSharper.Feature.Services.UI.ActiveText.LinkNavigator): goes to what
// a link in a text (a stack frame's file or member) names. Plain: records the links navigated to.
using System.Collections.Generic;

namespace JetBrains.ReSharper.Feature.Services.UI.ActiveText
{
  public class LinkNavigator
  {
    public List<string> Navigated { get; } = new List<string>();

    public void Navigate(string link) => Navigated.Add(link);
  }
}
