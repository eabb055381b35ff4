/*
 * Supplies coverage filters for Unity solutions on top of the settings-based base provider. It
 * excludes system modules plus Unity, Mono, I18N, NUnit and netstandard assemblies. It includes
 * every assembly name the solution tracker reports, and it keeps the base attribute filters while
 * also honoring Unity's ExcludeFromCoverage attribute. It is used through
 * IRiderUnityFiltersProvider by RiderUnityUnitTestingFiltersProvider.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.dotCover.ClientCore.Filtering.Model.Interface;
using JetBrains.dotCover.Ide.Core.Filtering.Model;
using JetBrains.dotCover.Interactive.Core.FilterManagement.Model.Interface;
using JetBrains.dotCover.Interactive.Core.Filtering.Model;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.ProjectModel;

namespace JetBrains.dotCover.RiderPlugin.Backend.UnitTesting.UnityPlugin
{
  [SolutionComponent]
  internal class RiderUnityFiltersProvider : SettingsBasedFiltersProviderBase, IRiderUnityFiltersProvider
  {
    private readonly ISystemModuleFiltersProvider mySystemModuleFiltersProvider;
    private readonly ISolutionAssemblyNamesTracker mySolutionAssemblyNamesTracker;

    public RiderUnityFiltersProvider(IFilterSettingsManager filterSettingsManager, ISystemModuleFiltersProvider systemModuleFiltersProvider, ISolutionAssemblyNamesTracker solutionAssemblyNamesTracker)
      : base(filterSettingsManager)
    {
      mySystemModuleFiltersProvider = systemModuleFiltersProvider;
      mySolutionAssemblyNamesTracker = solutionAssemblyNamesTracker;
    }

    protected override IEnumerable<CoverageFilter> GetAdditionalExcludeCoverageFilters()
    {
      // The system-module excludes come first and the Unity-specific patterns are appended. Each
      // filter narrows only its first field and leaves the other three as "*". The netstandard
      // entry alone has no wildcard.
      return new List<CoverageFilter>(mySystemModuleFiltersProvider.GetExcludeFilters())
      {
        new CoverageFilter("Unity.*", "*", "*", "*"),
        new CoverageFilter("UnityEditor*", "*", "*", "*"),
        new CoverageFilter("UnityEngine*", "*", "*", "*"),
        new CoverageFilter("Mono.*", "*", "*", "*"),
        new CoverageFilter("I18N*", "*", "*", "*"),
        new CoverageFilter("nunit.*", "*", "*", "*"),
        new CoverageFilter("netstandard", "*", "*", "*"),
      };
    }

    protected override IEnumerable<CoverageFilter> GetAdditionalIncludeCoverageFilters()
    {
      // Select is lazy, so the include list reflects the tracker's assembly names at the time the
      // caller enumerates it, not when this method is called.
      return mySolutionAssemblyNamesTracker.AssemblyNames.Select(name => new CoverageFilter(name, "*", "*", "*"));
    }

    protected override IEnumerable<AttributeFilter> GetAdditionalAttributeFilters()
    {
      // The base attribute filters are copied and extended, not replaced.
      return new List<AttributeFilter>(base.GetAdditionalAttributeFilters())
      {
        new AttributeFilter("UnityEngine.TestTools.ExcludeFromCoverage"),
      };
    }
  }
}
