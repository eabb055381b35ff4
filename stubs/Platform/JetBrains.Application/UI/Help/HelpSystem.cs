// Stand-in for the IDE platform's help (JetBrains.Application.UI.Help.HelpSystem): opens help topics. Plain: records
// the topics asked for.
using System.Collections.Generic;

namespace JetBrains.Application.UI.Help
{
  public class HelpSystem
  {
    public List<string> Shown { get; } = new List<string>();

    public void ShowHelp(string topic) => Shown.Add(topic);
  }
}
