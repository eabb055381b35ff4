// Stand-in for the IDE platform's help (JetBrains.Application.UI.Help.HelpSystem): shows the help topic of a keyword.
// Plain: it keeps the topics asked for.
using System.Collections.Generic;

namespace JetBrains.Application.UI.Help
{
  public class HelpSystem
  {
    public enum HelpKind
    {
      Default
    }

    public IList<string> ShownTopics { get; } = new List<string>();

    public void ShowHelp(string keyword, HelpKind kind) => ShownTopics.Add(keyword);
  }
}
