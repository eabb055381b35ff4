/*
 * Supplies the coverage filters and the attribute filters that coverage should apply.
 */
using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.Core.Filtering.Model.Interface
{
  public interface IFiltersProvider
  {
    CoverageFilterSet GetCoverageFilters();

    AttributeFilterSet GetAttributeFilters();
  }
}
