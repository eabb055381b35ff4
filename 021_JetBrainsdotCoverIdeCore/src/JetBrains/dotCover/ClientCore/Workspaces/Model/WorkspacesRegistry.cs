using System.Collections.Generic;
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface;
using JetBrains.dotCover.Workspace;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.ClientCore.Workspaces.Model
{
  /// <summary>
  /// The IDE creates its workspaces through this factory, which has the factory it wraps create them and keeps each
  /// one in the registry until its lifetime ends.
  /// </summary>
  [ShellComponent]
  public class WorkspacesRegistry : IWorkspacesRegistry, IWorkspaceFactory
  {
    private readonly IWorkspaceFactory myWorkspaceFactory;
    private readonly CollectionEvents<IWorkspace> myWorkspaces;

    public WorkspacesRegistry(Lifetime lifetime, IWorkspaceFactory workspaceFactory)
    {
      myWorkspaceFactory = workspaceFactory;
      myWorkspaces = new CollectionEvents<IWorkspace>(lifetime, "WorkspacesRegistry.Workspaces", new List<IWorkspace>());
    }

    public IReadonlyCollectionEvents<IWorkspace> Workspaces => myWorkspaces;

    public bool CreateWorkspace(IEnumerable<INotificationsSink> notificationsSinks, out LifetimeDefinition lifetimeDefinition, out IWorkspace workspace)
    {
      if (!myWorkspaceFactory.CreateWorkspace(notificationsSinks, out lifetimeDefinition, out workspace))
        return false;
      var createdWorkspace = workspace;
      lock (myWorkspaces)
        myWorkspaces.Add(lifetimeDefinition.Lifetime, createdWorkspace);
      return true;
    }
  }
}
