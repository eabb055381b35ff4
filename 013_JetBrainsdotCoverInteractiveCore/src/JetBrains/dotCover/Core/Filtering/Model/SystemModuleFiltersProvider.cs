/*
 * Gives exclude filters for system modules: each mask matches module names, while class, function
 * and process are all '*', so every member of a matching module is excluded.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application;
using JetBrains.dotCover.Core.Filtering.Model.Interface;
using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.Core.Filtering.Model
{
  [ShellComponent]
  public class SystemModuleFiltersProvider : ISystemModuleFiltersProvider
  {
    private static readonly string[] ourSystemModuleMasks = {"mscorlib", "netstandard", "System", "System.*", "Microsoft.*"};

    public IEnumerable<CoverageFilter> GetExcludeFilters() =>
      ourSystemModuleMasks.Select(mask => new CoverageFilter(mask, "*", "*", "*")).ToList();
  }
}
