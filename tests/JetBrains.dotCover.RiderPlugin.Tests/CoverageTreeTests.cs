/*
 * Tests what a RiderCoverageHost passes from a workspace's snapshot to the front end. Publish
 * creates a workspace through the registry, lets the test add tree nodes, opens a cumulative
 * snapshot in the host folder, and waits until the front end has the workspace and its snapshot,
 * keyed by the workspace id. Tests then read the tree through its Sync calls or change snapshot
 * options on either end. The last test registers its own structure and details in a child
 * container, to check unnamed nodes, children without matching details, and snapshots whose
 * lifetime has ended.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Core;
using JetBrains.dotCover.ClientCore.Workspaces.Model.External;
using JetBrains.dotCover.Ide.Core.Highlighting.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface;
using JetBrains.dotCover.Interactive.Core.PresentationState.Model;
using JetBrains.dotCover.Shared.CoverageTree;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.CoverageAnalysis;
using JetBrains.dotCover.Workspace.Contract.CoverageTree;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.Lifetimes;
using JetBrains.Rider.Model;
using RiderCoverage;
using Xunit;

namespace JetBrains.dotCover.RiderPlugin.Tests
{
  public class CoverageTreeTests
  {
    /// <summary>
    /// The number shows up as a node's Priority, so a Type root has priority 3.
    /// </summary>
    private static readonly NodeKind Type = new NodeKind("Type", 3), Method = new NodeKind("Method", 4);

    /// <summary>
    /// Each host gets a fresh temporary folder of its own.
    /// </summary>
    internal static RiderCoverageHost CreateHost() =>
      new RiderCoverageHost(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rider-coverage-test-" + Guid.NewGuid().ToString("N"))).FullName);

    private static RdDotCoverSnapshot Publish(RiderCoverageHost host, Action<ExternalWorkspace> fill)
    {
      // The registry's out value is the workspace; the other outputs are not used here.
      host.Registry.CreateWorkspace(new INotificationsSink[0], out _, out var created);
      var workspace = (ExternalWorkspace) created;
      fill(workspace);
      workspace.OpenOrCreateCumulativeSnapshotAsync((host.Folder / "snapshot.utdcvr").FullPath, true, NullProgressId.Instance).Wait();
      var id = workspace.Id.ToString();
      // The front end must have both the workspace and its snapshot before the snapshot is
      // returned.
      Assert.True(RiderCoverageHost.WaitUntil(() => host.FrontEnd.Workspaces.ContainsKey(id) && host.FrontEnd.Workspaces[id].Snapshot.Value != null));
      return host.FrontEnd.Workspaces[id].Snapshot.Value;
    }

    [Fact]
    public void FrontEndGetsTheRootAndChildrenOfTheWorkspacesTree()
    {
      using (var host = CreateHost())
      {
        var tree = Publish(host, workspace =>
        {
          // CoverageDetails are percent, total and covered statements: (75, 8, 6) leaves 2
          // uncovered, Add's (100, 5, 5) none, and Div's (33, 3, 1) 2.
          workspace.AddCoverageTreeNode(null, new CoverageNodeId(1), "Calc", Type, NodeModifier.Public, new CoverageDetails(75, 8, 6));
          workspace.AddCoverageTreeNode(new CoverageNodeId(1), new CoverageNodeId(2), "Calc.Add", Method, NodeModifier.Public, new CoverageDetails(100, 5, 5));
          workspace.AddCoverageTreeNode(new CoverageNodeId(1), new CoverageNodeId(3), "Calc.Div", Method, NodeModifier.Private, new CoverageDetails(33, 3, 1));
        }).CoverageTree;

        var root = tree.GetRoot.Sync(Unit.Instance);
        // The icon name joins "CoverageNode", the kind's name and the modifier.
        Assert.Equal((1, "Calc", "CoverageNode.Type.Public", 75, 8, 2, (byte) 3),
          (root.Id, root.Name, root.Icon.Name, root.CoveragePercent, root.TotalStatements, root.UncoveredStatements, root.Priority));
        var children = tree.GetChildren.Sync(1);
        Assert.Equal(new[] {"#2 Calc.Add CoverageNode.Method.Public 0", "#3 Calc.Div CoverageNode.Method.Private 2"},
          children.Select(node => $"#{node.Id} {node.Name} {node.Icon.Name} {node.UncoveredStatements}"));
        // Node 1 has the two methods as children; node 3 has none.
        Assert.True(tree.HasChildren.Sync(1));
        Assert.False(tree.HasChildren.Sync(3));
      }
    }

    [Fact]
    public void SnapshotOptionsFollowEitherEnd()
    {
      using (var host = CreateHost())
      {
        ExternalWorkspace workspace = null;
        // By default, highlighting is on and namespaces are not flattened.
        var configuration = Publish(host, created => workspace = created).Configuration;
        Assert.True(configuration.HighlightingEnabled.Value);
        Assert.False(configuration.FlattenNamespaces.Value);

        // A change from the front end reaches the settings and turns the workspace's grouping off.
        configuration.FlattenNamespaces.Value = true;
        Assert.True(RiderCoverageHost.WaitUntil(() => host.Settings.GetValue((SnapshotPresentationSettings s) => s.FlattenNamespaces)));
        Assert.True(RiderCoverageHost.WaitUntil(() => workspace.GroupingEnabled == false));

        // Highlighting follows both ways: from the front end to the snapshot's highlighting state,
        // then back.
        configuration.HighlightingEnabled.Value = false;
        var highlighting = workspace.SnapshotContainer.Value.GetComponent<ISnapshotHighlightingState>().HighlightingEnabled;
        Assert.True(RiderCoverageHost.WaitUntil(() => !highlighting.Value));
        highlighting.Value = true;
        Assert.True(RiderCoverageHost.WaitUntil(() => configuration.HighlightingEnabled.Value));
      }
    }

    /// <summary>A snapshot whose structure and coverage disagree, or that has no nodes.</summary>
    private class Snapshot : ICoverageTreeStructureProvider, ICoverageDetailsProvider
    {
      /// <summary>
      /// The root has no name and no kind; the test expects these to come out as an empty name and
      /// a null icon name.
      /// </summary>
      public NodeInfo Root = new NodeInfo(new CoverageNodeId(0), null, null, NodeModifier.None, true);
      public List<NodeInfo> Children = new List<NodeInfo>();
      public List<CoverageDetails> ChildDetails = new List<CoverageDetails>();
      public NodeInfo GetRootNodeInfo() => Root;
      /// <summary>
      /// Answers the root for any id, so every node looks like the root.
      /// </summary>
      public NodeInfo GetNodeInfo(CoverageNodeId nodeId) => Root;
      public IEnumerable<NodeInfo> GetChildInfos(CoverageNodeId nodeId) => Children;
      public WorkspaceSignalId GetStructureChangedSignalId() => new WorkspaceSignalId("Structure");
      public CoverageDetails GetRootDetails() => new CoverageDetails(0, 0, 0);
      /// <summary>
      /// Returns the list as it stands, even when it is shorter than Children.
      /// </summary>
      public IEnumerable<CoverageDetails> GetChildDetails(CoverageNodeId nodeId) => ChildDetails;
      public WorkspaceSignalId GetDetailsChangedSignalId() => new WorkspaceSignalId("Details");
    }

    [Fact]
    public void UnnamedNodesMismatchedDetailsAndEndedSnapshots()
    {
      using (var host = CreateHost())
      using (var snapshotLifetime = new LifetimeDefinition())
      {
        // The snapshot's components as the workspace gives them, with a structure and coverage of the test's.
        ExternalWorkspace workspace = null;
        // Only the workspace is needed here; its snapshot container is the parent of the test's
        // own container.
        Publish(host, created => workspace = created);
        var snapshot = new Snapshot();
        // A child container over the workspace's snapshot components, so the registered Snapshot
        // serves structure and details.
        var container = new LightContainer((LightContainer) workspace.SnapshotContainer.Value);
        container.Register(snapshot);
        var rdWorkspace = new RdDotCoverWorkspace();
        // The snapshot lives on snapshotLifetime, which the test ends later.
        rdWorkspace.Snapshot.Value = host.SnapshotFactory.CreateRiderSnapshot(snapshotLifetime.Lifetime, container);
        // Added to the back end under "test"; the wait below is for the front end's copy.
        host.BackEnd.Workspaces.Add("test", rdWorkspace);
        Assert.True(RiderCoverageHost.WaitUntil(() => host.FrontEnd.Workspaces.ContainsKey("test") && host.FrontEnd.Workspaces["test"].Snapshot.Value != null));
        var tree = host.FrontEnd.Workspaces["test"].Snapshot.Value.CoverageTree;

        var root = tree.GetRoot.Sync(Unit.Instance);
        Assert.Equal("", root.Name);
        Assert.Null(root.Icon.Name);

        // Two children but details for only one, so the children request returns none.
        snapshot.Children.Add(new NodeInfo(new CoverageNodeId(1), "A", Type, NodeModifier.None, false));
        snapshot.Children.Add(new NodeInfo(new CoverageNodeId(2), "B", Type, NodeModifier.None, false));
        snapshot.ChildDetails.Add(new CoverageDetails(50, 2, 1));
        Assert.Empty(tree.GetChildren.Sync(0));

        // Once the snapshot's lifetime ends, GetRoot and GetChildren throw
        // OperationCanceledException, while HasChildren answers false.
        snapshotLifetime.Terminate();
        Assert.Throws<OperationCanceledException>(() => tree.GetRoot.Sync(Unit.Instance));
        Assert.Throws<OperationCanceledException>(() => tree.GetChildren.Sync(0));
        Assert.False(tree.HasChildren.Sync(0));
      }
    }
  }
}
