using System.Collections.Generic;
using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.Core.Filtering.Model.Interface
{
  public interface ISystemModuleFiltersProvider
  {
    /// <summary>
    /// Excludes of the runtime's and the platform's own assemblies.
    /// </summary>
    IEnumerable<CoverageFilter> GetExcludeFilters();
  }
}
