// Stand-in for the IDE platform's options search (JetBrains.Application.UI.Options.OptionsDialog.Search.IFilterable):
// a page filtered by the search's result and by a search of its own.
using JetBrains.Application.UI.Options;
using JetBrains.DataFlow;

namespace JetBrains.Application.UI.Options.OptionsDialog.Search
{
  public interface IFilterable
  {
    IProperty<OptionsFilterResult> SearchFilter { get; }

    string LocalSearch { get; set; }
  }
}
