// Stand-in for the IDE platform's options search
// (JetBrains.Application.UI.Options.OptionsDialog.Search.ISearchablePage): an options page the search looks into.
using System.Collections.Generic;
using JetBrains.Application.UI.Options;

namespace JetBrains.Application.UI.Options.OptionsDialog.Search
{
  public interface ISearchablePage
  {
    OptionsPageKeywords GetKeywords();

    void HighLightKeyword(OptionsFilterResult text);

    IEnumerable<string> GetTagKeywordsForPage();
  }
}
