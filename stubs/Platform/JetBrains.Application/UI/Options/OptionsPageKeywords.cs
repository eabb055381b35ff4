// Stand-in for the IDE platform's options search (JetBrains.Application.UI.Options.OptionsPageKeywords): the words an
// options page is found by, each with the item it finds.
using System.Collections.Generic;

namespace JetBrains.Application.UI.Options
{
  public class OptionsPageKeywords
  {
    public OptionsPageKeywords(IList<KeyValuePair<string, object>> keywords)
    {
      Keywords = keywords;
    }

    public IList<KeyValuePair<string, object>> Keywords { get; }
  }
}
