using System.Collections.Generic;
using JetBrains.DataFlow;
using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.Interactive.Core.FilterManagement.Model.Interface
{
  public enum FilterSettingsScope
  {
    Global
  }

  /// <summary>
  /// The coverage and attribute filters the user set, per settings scope.
  /// </summary>
  public interface IFilterSettingsManager
  {
    IEnumerable<FilterSettingsScope> GetAvailableScopes();

    /// <summary>
    /// False when the scope holds no coverage filter.
    /// </summary>
    bool TryGetCoverageFiltersForScope(FilterSettingsScope scope, out CoverageFilterSet filterSet);

    /// <summary>
    /// False when the scope holds no attribute filter.
    /// </summary>
    bool TryGetAttributeFiltersForScope(FilterSettingsScope scope, out AttributeFilterSet filterSet);

    /// <summary>
    /// Fires when the filters of any scope change.
    /// </summary>
    ISimpleSignal FiltersChanged { get; }
  }
}
