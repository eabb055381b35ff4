using JetBrains.Lifetimes;

namespace JetBrains.dotCover.Ide.Core.Workspaces.Model.Interface
{
  /// <summary>
  /// Of the workspace owners registered, the one with the highest priority is active: its workspace is the one shown.
  /// </summary>
  public interface IActiveWorkspaceTracker
  {
    void Register(Lifetime lifetime, PrioritizedActiveWorkspaceTrackerBase tracker);
  }

  public abstract class PrioritizedActiveWorkspaceTrackerBase
  {
    protected PrioritizedActiveWorkspaceTrackerBase(Lifetime lifetime, IActiveWorkspaceTracker activeWorkspaceTracker)
    {
      activeWorkspaceTracker.Register(lifetime, this);
    }

    public abstract int Priority { get; }
  }
}
