using System;
using System.Threading.Tasks;
using JetBrains.DataFlow;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.Workspace;

namespace JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage
{
  /// <summary>
  /// Owns the workspace that holds the solution's cumulative coverage.
  /// </summary>
  public interface ISolutionCoverageWorkspaceController
  {
    /// <summary>
    /// Creates the workspace unless a working one is bound.
    /// </summary>
    Task BindToWorkspaceAsync(IWorkspaceFactory workspaceFactory);

    /// <summary>
    /// Runs the action with the bound workspace; false when none is bound or it can't be reached.
    /// </summary>
    bool TryExecuteWithWorkspace(Action<IWorkspace> action);

    ISignal<IWorkspace> BoundToWorkspace { get; }
  }
}
