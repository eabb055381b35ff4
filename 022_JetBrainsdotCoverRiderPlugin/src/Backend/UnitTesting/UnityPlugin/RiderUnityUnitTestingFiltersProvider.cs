/*
 * Chooses between the default unit-testing filters and the Unity filters for the whole solution.
 * When solution loading reaches its Done stage, a queued task decides whether the solution is a
 * Unity solution: it is one if any project can have alternate output. Both filter getters then
 * delegate to the Unity provider in that case and to the base class otherwise. Until that task has
 * run, the base filters are returned.
 */
using System.Linq;
using JetBrains.Application.Threading;
using JetBrains.dotCover.ClientCore.Filtering.Model.Interface;
using JetBrains.dotCover.Interactive.Core.FilterManagement.Model.Interface;
using JetBrains.dotCover.Ide.Core.Filtering.Model;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.HostProvider;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Tasks;
using JetBrains.ReSharper.Host.Features.UnitTesting;
using JetBrains.Util;

namespace JetBrains.dotCover.RiderPlugin.Backend.UnitTesting.UnityPlugin
{
  [SolutionComponent]
  internal class RiderUnityUnitTestingFiltersProvider : UnitTestingFiltersProvider
  {
    private readonly IRiderUnityFiltersProvider myUnityFiltersProvider;

    /// <summary>
    /// Written only by the load task below; it stays false, and the base filters stay in use, until
    /// that task runs.
    /// </summary>
    private bool myIsUnitySolution;

    public RiderUnityUnitTestingFiltersProvider(
      Lifetime lifetime, 
      ISolution solution,
      IFilterSettingsManager filterSettingsManager, 
      ISolutionAssemblyNamesTracker solutionAssemblyNamesTracker,
      ISolutionLoadTasksScheduler solutionLoadTasksScheduler,
      IRiderAlternateProjectOutputProvider alternateProjectOutputProvider,
      IRiderUnityFiltersProvider unityFiltersProvider,
      IShellLocks shellLocks)
      : base(lifetime, filterSettingsManager, solutionAssemblyNamesTracker)
    {
      myUnityFiltersProvider = unityFiltersProvider;

      // Queued for the Done stage, so the decision is made once, after the project model has
      // loaded.
      solutionLoadTasksScheduler.EnqueueTask(new SolutionLoadTask("RiderUnityUnitTestingFiltersProvider.SolutionLoadTask.Done", SolutionLoadTaskKinds.Done, () =>
      {
        using (shellLocks.UsingReadLock())
        {
          // The project model is read under the shell read lock; one project that can have
          // alternate output is enough to switch the whole solution to the Unity filters.
          myIsUnitySolution = solution.GetAllProjects().Any(p => alternateProjectOutputProvider.ProjectCanHaveAlternateOutput(p));
        }
      }));
    }

    public override CoverageFilterSet GetCoverageFilters()
    {
      if (!myIsUnitySolution)
      {
        return base.GetCoverageFilters();
      }

      // Example: in a solution where any project can have alternate output, both coverage and
      // attribute filters come from RiderUnityFiltersProvider, never a mix.
      return myUnityFiltersProvider.GetCoverageFilters();
    }

    public override AttributeFilterSet GetAttributeFilters()
    {
      if (!myIsUnitySolution)
      {
        return base.GetAttributeFilters();
      }

      return myUnityFiltersProvider.GetAttributeFilters();
    }
  }
}
