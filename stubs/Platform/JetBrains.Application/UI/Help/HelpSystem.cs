// Stand-in for the IDE platform's help (JetBrains.Application.UI.Help.HelpSystem): opens help topics. Plain: holds
// nothing; no topic is opened here.
namespace JetBrains.Application.UI.Help
{
  public class HelpSystem
  {
  }
}
