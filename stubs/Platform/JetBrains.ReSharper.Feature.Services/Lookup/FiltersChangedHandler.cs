// Stand-in for the IDE's code completion (JetBrains.ReSharper.Feature.Services.Lookup.FiltersChangedHandler): the
// handler of a lookup's changed active filters.
using System.Collections.Generic;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Filters;

namespace JetBrains.ReSharper.Feature.Services.Lookup
{
  public delegate void FiltersChangedHandler(List<ICompletionListFilter> activeFilters);
}
