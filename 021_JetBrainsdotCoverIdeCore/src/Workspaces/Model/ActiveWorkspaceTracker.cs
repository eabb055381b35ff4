/*
 * Holds registered prioritized trackers for exactly the lifetime given at registration: Bracket
 * adds the tracker under a lock at once and removes it when that lifetime ends.
 */
using System.Collections.Generic;
using JetBrains.dotCover.Ide.Core.Workspaces.Model.Interface;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;

namespace JetBrains.dotCover.Ide.Core.Workspaces.Model
{
  [SolutionComponent]
  public class ActiveWorkspaceTracker : IActiveWorkspaceTracker
  {
    private readonly List<PrioritizedActiveWorkspaceTrackerBase> myTrackers = new List<PrioritizedActiveWorkspaceTrackerBase>();

    public void Register(Lifetime lifetime, PrioritizedActiveWorkspaceTrackerBase tracker) =>
      lifetime.Bracket(() => { lock (myTrackers) myTrackers.Add(tracker); }, () => { lock (myTrackers) myTrackers.Remove(tracker); });
  }
}
