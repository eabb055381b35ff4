// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Filters.ICompletionListFilter): a filter of a
// lookup's items the user switches on (shown: only its items) or off (hidden: none of its items).
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems;

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Filters
{
  public interface ICompletionListFilter
  {
    CompletionListFilterState State { get; set; }

    bool Accepts(ILookupItem item);
  }
}
