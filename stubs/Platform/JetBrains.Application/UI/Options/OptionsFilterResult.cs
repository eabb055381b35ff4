// Stand-in for the IDE platform's options search (JetBrains.Application.UI.Options.OptionsFilterResult): the items of
// a page that match a search.
using System.Collections.Generic;

namespace JetBrains.Application.UI.Options
{
  public class OptionsFilterResult
  {
    public OptionsFilterResult(string text, IList<object> filteredTreeItems)
    {
      Text = text;
      FilteredTreeItems = filteredTreeItems;
    }

    public string Text { get; }
    public IList<object> FilteredTreeItems { get; }
  }
}
