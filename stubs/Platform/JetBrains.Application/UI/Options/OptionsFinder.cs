// Stand-in for the IDE platform's options search (JetBrains.Application.UI.Options.OptionsFinder): finds the items of
// a page whose keywords contain the searched text, ignoring case.
using System;
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.Application.UI.Options
{
  public static class OptionsFinder
  {
    public static OptionsFilterResult FilterPage(string text, IList<KeyValuePair<string, object>> keywords, string pageName) =>
      new OptionsFilterResult(text, string.IsNullOrEmpty(text)
        ? keywords.Select(keyword => keyword.Value).Distinct().ToList()
        : keywords.Where(keyword => keyword.Key.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
          .Select(keyword => keyword.Value).Distinct().ToList());
  }
}
