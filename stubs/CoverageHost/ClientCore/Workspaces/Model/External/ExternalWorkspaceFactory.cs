// Stand-in for the coverage workspace host process (the client of an external workspace): the program that holds
// coverage snapshots, merges test runs into the cumulative one and answers questions about them can't be had. Plain:
// each workspace is an ExternalWorkspace in this process that keeps what it is given.
using System.Collections.Generic;
using System.Reflection;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Workspace;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.ClientCore.Workspaces.Model.External
{
  public class ExternalWorkspaceFactory : IWorkspaceFactory
  {
    private readonly Lifetime myLifetime;
    private readonly LightContainer myHostComponents;
    private readonly IReadOnlyList<Assembly> mySnapshotComponentAssemblies;

    /// <param name="hostComponents">The components of the IDE that snapshot client model components take.</param>
    /// <param name="snapshotComponentAssemblies">The assemblies whose snapshot client model components each snapshot gets.</param>
    public ExternalWorkspaceFactory(Lifetime lifetime, LightContainer hostComponents, IReadOnlyList<Assembly> snapshotComponentAssemblies)
    {
      myLifetime = lifetime;
      myHostComponents = hostComponents;
      mySnapshotComponentAssemblies = snapshotComponentAssemblies;
    }

    public List<ExternalWorkspace> Workspaces { get; } = new List<ExternalWorkspace>();

    public bool CreateWorkspace(IEnumerable<INotificationsSink> notificationsSinks, out LifetimeDefinition lifetimeDefinition, out IWorkspace workspace)
    {
      lifetimeDefinition = new LifetimeDefinition(myLifetime) {Id = "Workspace"};
      var externalWorkspace = new ExternalWorkspace(lifetimeDefinition.Lifetime, myHostComponents, mySnapshotComponentAssemblies);
      lock (Workspaces) Workspaces.Add(externalWorkspace);
      workspace = externalWorkspace;
      return true;
    }
  }
}
