/*
 * Opens the snapshot artefacts already present in the data context, with one activator call per
 * artefact and the scenario from the overridable Scenario property. Update enables the action only
 * when an activator resolves and the context has artefacts. Execute still checks the list for null
 * and for emptiness itself.
 */
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.Components;
using JetBrains.DotTrace.DataStructures;
using JetBrains.DotTrace.DataStructures.Other;
using JetBrains.DotTrace.Ide.Core.Common.Helpers.Actions;
using JetBrains.DotTrace.Ide.Core.Common.Interfaces;
using JetBrains.Profiler.ProfilingSessions.Sessions;

namespace JetBrains.DotTrace.Ide.Rider.Helpers.Actions
{
  public class RiderOpenSnapshotFromListBase
  {
    public virtual bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return context.TryGetDotTraceComponent<ISnapshotActivator>() != null && context.HasArtifacts();
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var artifacts = context.GetData(DotTraceIdeDataConstants.Artefacts);
      if (artifacts == null)
        return;

      // An empty list does nothing, and a list that TooManyToOpen rejects opens none of its items.
      if (artifacts.Count > 0)
      {
        if (MultipleSnapshotsActions.TooManyToOpen(artifacts.Count))
          return;
        var activator = context.GetDotTraceComponent<ISnapshotActivator>();
        foreach (var artefact in artifacts)
        {
          activator.Activate(artefact, Scenario);
        }
      }
    }

    /// <summary>
    /// Subclasses override this to tag their activations; the default is Other.
    /// </summary>
    protected virtual SnapshotOpeningScenario Scenario => SnapshotOpeningScenario.Other;
  }
}
