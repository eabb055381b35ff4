/*
 * Publishes each registered dotCover workspace to the current solution's Rd model. For each
 * workspace the registry reports, a Rider workspace model is built and added to the Workspaces map
 * under the string form of its WorkspaceId. The entry is added for that workspace's lifetime, so
 * it goes when the workspace does.
 */
using JetBrains.Annotations;
using JetBrains.DataFlow;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.Workspace;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Host.Features;
using JetBrains.Rider.Model;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.RiderPlugin.Backend.Workspaces
{
  [SolutionComponent]
  class RiderWorkspacesRegistrar
  {
    public RiderWorkspacesRegistrar(
      Lifetime lifetime,
      IWorkspacesRegistry workspacesRegistry,
      RiderWorkspaceFactory riderWorkspaceFactory,
      SolutionModel solutionModel)
    {
      var solution = solutionModel.GetCurrentSolution();

      workspacesRegistry.Workspaces.View(lifetime, (workspaceLifetime, workspace) =>
      {
        var riderWorkspace = riderWorkspaceFactory.CreateRiderWorkspace(workspaceLifetime, workspace);
        var workspaceId = workspace.GetComponent<WorkspaceId>();
        solution.GetDotCoverModel().Workspaces.Add(workspaceLifetime, workspaceId.ToString(), riderWorkspace);
      });
    }
  }
}
