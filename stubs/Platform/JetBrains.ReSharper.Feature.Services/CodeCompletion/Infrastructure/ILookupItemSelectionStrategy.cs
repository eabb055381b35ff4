// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.ILookupItemSelectionStrategy): picks the
// selected item of a lookup's current items.
using JetBrains.ReSharper.Feature.Services.Lookup;

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure
{
  public interface ILookupItemSelectionStrategy
  {
    LookupSelection GetSelection(FilteredLookupItems items, LookupSelection previousSelection, LookupSelectionKind selectionKind);
  }
}
