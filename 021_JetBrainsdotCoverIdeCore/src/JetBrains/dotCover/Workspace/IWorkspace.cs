using JetBrains.DataFlow;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.Workspace
{
  /// <summary>
  /// A coverage workspace: a host of snapshots, with its services as components and the container of the snapshot
  /// open in it (null while none is).
  /// </summary>
  public interface IWorkspace : ILightContainer
  {
    Lifetime Lifetime { get; }

    IProperty<ILightContainer> SnapshotContainer { get; }

    /// <summary>
    /// True once the workspace can no longer be reached.
    /// </summary>
    bool HasCommunicationIssues();
  }
}
