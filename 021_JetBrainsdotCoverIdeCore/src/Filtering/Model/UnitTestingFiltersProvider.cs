/*
 * Builds coverage and attribute filters from the user's filter settings through a settings-based
 * base provider, adding an include filter for every output assembly of the solution. It re-fires
 * the settings manager's change signal as its own FiltersChanged, which lives for the component's
 * lifetime. Assembly names are read again each time the filters are built, so they follow the
 * solution's current projects.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.DataFlow;
using JetBrains.dotCover.ClientCore.Filtering.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.HostProvider;
using JetBrains.dotCover.Interactive.Core.FilterManagement.Model.Interface;
using JetBrains.dotCover.Interactive.Core.Filtering.Model;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;

namespace JetBrains.dotCover.Ide.Core.Filtering.Model
{
  /// <summary>
  /// The user's filters, with the assemblies of the solution's projects included.
  /// </summary>
  [SolutionComponent]
  public class UnitTestingFiltersProvider : IUnitTestingFiltersProvider
  {
    private readonly SolutionFiltersProvider myFiltersProvider;

    public UnitTestingFiltersProvider(Lifetime lifetime, IFilterSettingsManager filterSettingsManager,
      ISolutionAssemblyNamesTracker solutionAssemblyNamesTracker)
    {
      myFiltersProvider = new SolutionFiltersProvider(filterSettingsManager, solutionAssemblyNamesTracker);
      FiltersChanged = new SimpleSignal(lifetime, "UnitTestingFiltersProvider.FiltersChanged");
      // Only settings changes fire the signal; adding or removing projects changes the filters
      // without firing it.
      filterSettingsManager.FiltersChanged.Advise(lifetime, FiltersChanged.Fire);
    }

    public ISimpleSignal FiltersChanged { get; }

    /// <summary>
    /// Virtual, so subclasses can adjust the filters that the nested provider computes.
    /// </summary>
    public virtual CoverageFilterSet GetCoverageFilters() => myFiltersProvider.GetCoverageFilters();

    public virtual AttributeFilterSet GetAttributeFilters() => myFiltersProvider.GetAttributeFilters();

    private class SolutionFiltersProvider : SettingsBasedFiltersProviderBase
    {
      private readonly ISolutionAssemblyNamesTracker mySolutionAssemblyNamesTracker;

      public SolutionFiltersProvider(IFilterSettingsManager filterSettingsManager, ISolutionAssemblyNamesTracker solutionAssemblyNamesTracker)
        : base(filterSettingsManager)
      {
        mySolutionAssemblyNamesTracker = solutionAssemblyNamesTracker;
      }

      /// <summary>
      /// Each assembly name gets one include filter with wildcards in its other three fields.
      /// </summary>
      protected override IEnumerable<CoverageFilter> GetAdditionalIncludeCoverageFilters() =>
        mySolutionAssemblyNamesTracker.AssemblyNames.Select(name => new CoverageFilter(name, "*", "*", "*"));
    }
  }
}
