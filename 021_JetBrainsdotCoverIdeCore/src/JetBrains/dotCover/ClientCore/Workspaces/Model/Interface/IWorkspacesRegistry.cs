using JetBrains.DataFlow;
using JetBrains.dotCover.Workspace;

namespace JetBrains.dotCover.ClientCore.Workspaces.Model.Interface
{
  /// <summary>
  /// The workspaces there are: each is in the collection while it lives.
  /// </summary>
  public interface IWorkspacesRegistry
  {
    IReadonlyCollectionEvents<IWorkspace> Workspaces { get; }
  }
}
