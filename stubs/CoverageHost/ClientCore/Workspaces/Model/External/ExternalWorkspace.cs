// Stand-in for the coverage workspace host process (one workspace in it). Plain: it keeps the snapshot file, the
// coverage filters, sessions and tests given to it (a test counts as covered once a run's snapshot groups named
// it), the coverage tree nodes and document statements the host gives it, and runs its updates one at a time. A
// cumulative snapshot file is written with a header line; one without it is reported corrupt. It serves the coverage
// tree the host gives it (node by node, with each node's coverage) to the snapshots opened in it, and has an id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using JetBrains.Common.Ide.Core.DocumentsMarkup;
using JetBrains.DataFlow;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.SolutionCoverage;
using JetBrains.dotCover.Shared.CoverageTree;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.CoverageAnalysis;
using JetBrains.dotCover.Workspace.Contract.CoverageTree;
using JetBrains.dotCover.Workspace.Contract.DocumentsMarkup;
using JetBrains.dotCover.Workspace.Contract.DocumentsMarkup.PathMapping;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.dotCover.Workspace.Contract.Grouping;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.SourceCodeMapping;
using JetBrains.dotCover.Workspace.Contract.UnitTesting;
using JetBrains.dotCover.Workspace.Contract.WorkspaceCore;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.Util;

namespace JetBrains.dotCover.ClientCore.Workspaces.Model.External
{
  public class ExternalWorkspace : IWorkspace, ICumulativeSnapshotUpdater, IWorkspaceSnapshotManager, IWorkspaceSignalReceiver,
    ITestCoverageDataStatusChecker, ISourceCodeToCoverageTreeMapper, INamespaceGroupingConfigurator, IPathMappingRootConsumer, IWorkspaceContext,
    ICoverageTreeStructureProvider, ICoverageDetailsProvider
  {
    public const string SnapshotHeader = "cumulative coverage snapshot";

    private static readonly WorkspaceSignalId ourCoverageDataChanged = new WorkspaceSignalId("CoverageDataChanged");
    private static readonly WorkspaceSignalId ourTreeStructureChanged = new WorkspaceSignalId("TreeStructureChanged");
    private static int ourLastId;

    private readonly object myLock = new object();
    private readonly LightContainer myHostComponents;
    private readonly IReadOnlyList<Assembly> mySnapshotComponentAssemblies;
    private readonly SequentialLifetimes mySnapshotLifetimes;
    private readonly Signal<WorkspaceSignalId> mySignals;
    private readonly Dictionary<string, CoverageNodeId> myNodes = new Dictionary<string, CoverageNodeId>();
    private readonly Dictionary<FileSystemPath, DocumentStatementsInfo> myStatements = new Dictionary<FileSystemPath, DocumentStatementsInfo>();
    private readonly Dictionary<CoverageNodeId, (NodeInfo Info, CoverageDetails Details, List<CoverageNodeId> Children)> myTree =
      new Dictionary<CoverageNodeId, (NodeInfo, CoverageDetails, List<CoverageNodeId>)>();
    private CoverageNodeId myTreeRoot;
    private Task myQueue = Task.CompletedTask;
    private bool myHasCommunicationIssues;

    public ExternalWorkspace(Lifetime lifetime, LightContainer hostComponents, IReadOnlyList<Assembly> snapshotComponentAssemblies)
    {
      Lifetime = lifetime;
      myHostComponents = hostComponents;
      mySnapshotComponentAssemblies = snapshotComponentAssemblies;
      mySnapshotLifetimes = new SequentialLifetimes(lifetime);
      mySignals = new Signal<WorkspaceSignalId>(lifetime, "ExternalWorkspace.Signals");
      SnapshotContainer = new Property<ILightContainer>(lifetime, "ExternalWorkspace.SnapshotContainer", null);
    }

    public Lifetime Lifetime { get; }
    public WorkspaceId Id { get; } = new WorkspaceId("workspace-" + System.Threading.Interlocked.Increment(ref ourLastId));
    public IProperty<ILightContainer> SnapshotContainer { get; }
    public string SnapshotIndexFile { get; private set; }
    public SnapshotPersistenceMode PersistenceMode { get; private set; }
    public CoverageFilterSet CoverageFilters { get; private set; }
    public bool IgnoreTargetFrameworks { get; private set; }
    public bool? GroupingEnabled { get; private set; }
    public string PathMappingRoot { get; private set; }

    /// <summary>Session id → the tests of the session with coverage data, and whether it is up to date.</summary>
    public Dictionary<string, Dictionary<UnitTestPersistentElementId, bool>> Sessions { get; } = new Dictionary<string, Dictionary<UnitTestPersistentElementId, bool>>();

    private readonly List<string> myLog = new List<string>();

    /// <summary>What each update did, in order.</summary>
    public IReadOnlyList<string> Log
    {
      get { lock (myLock) return myLog.ToArray(); }
    }

    public T GetComponent<T>() => this is T component ? component : Id is T id ? id : throw new InvalidOperationException($"No component {typeof(T)}");

    public bool HasCommunicationIssues() => myHasCommunicationIssues;

    /// <summary>The host process is gone.</summary>
    public void LoseConnection() => myHasCommunicationIssues = true;

    public void AddCoverageNode(SourceCodeInfo sourceCodeInfo, CoverageNodeId nodeId)
    {
      lock (myLock) myNodes[Key(sourceCodeInfo)] = nodeId;
    }

    public void AddDocumentStatements(FileSystemPath sourceFile, DocumentStatementsInfo statements)
    {
      lock (myLock) myStatements[sourceFile] = statements;
    }

    private static string Key(SourceCodeInfo info) => info.ToString();

    /// <summary>Adds a node of the coverage tree under its parent (the root when the parent is null).</summary>
    public void AddCoverageTreeNode(CoverageNodeId parentId, CoverageNodeId nodeId, string name, NodeKind kind, NodeModifier modifier, CoverageDetails details)
    {
      lock (myLock)
      {
        myTree[nodeId] = (new NodeInfo(nodeId, name, kind, modifier, false), details, new List<CoverageNodeId>());
        if (parentId == null) myTreeRoot = nodeId;
        else myTree[parentId].Children.Add(nodeId);
      }
      mySignals.Fire(ourTreeStructureChanged);
    }

    // ICoverageTreeStructureProvider, ICoverageDetailsProvider: an empty tree is a root with no name, kind or statements

    private NodeInfo Info(CoverageNodeId nodeId)
    {
      var node = myTree[nodeId];
      return new NodeInfo(nodeId, node.Info.FullPresentableName, node.Info.Kind, node.Info.Modifier, node.Children.Count > 0);
    }

    public NodeInfo GetRootNodeInfo()
    {
      lock (myLock) return myTreeRoot == null ? new NodeInfo(new CoverageNodeId(0), null, null, NodeModifier.None, false) : Info(myTreeRoot);
    }

    public NodeInfo GetNodeInfo(CoverageNodeId nodeId)
    {
      lock (myLock) return Info(nodeId);
    }

    public IEnumerable<NodeInfo> GetChildInfos(CoverageNodeId nodeId)
    {
      lock (myLock) return myTree.TryGetValue(nodeId, out var node) ? node.Children.Select(Info).ToList() : new List<NodeInfo>();
    }

    public WorkspaceSignalId GetStructureChangedSignalId() => ourTreeStructureChanged;

    public CoverageDetails GetRootDetails()
    {
      lock (myLock) return myTreeRoot == null ? new CoverageDetails(0, 0, 0) : myTree[myTreeRoot].Details;
    }

    public IEnumerable<CoverageDetails> GetChildDetails(CoverageNodeId nodeId)
    {
      lock (myLock)
        return myTree.TryGetValue(nodeId, out var node) ? node.Children.Select(child => myTree[child].Details).ToList() : new List<CoverageDetails>();
    }

    public WorkspaceSignalId GetDetailsChangedSignalId() => ourCoverageDataChanged;

    /// <summary>Runs the update after the ones before; what follows it runs outside the workspace's lock.</summary>
    private Task Enqueue(string operation, Action action, Action afterwards = null)
    {
      lock (myLock)
      {
        myQueue = myQueue.ContinueWith(_ =>
        {
          if (myHasCommunicationIssues) throw new IOException("The workspace host process can't be reached");
          lock (myLock)
          {
            action();
            myLog.Add(operation);
          }
          afterwards?.Invoke();
        }, TaskScheduler.Default);
        return myQueue;
      }
    }

    // ICumulativeSnapshotUpdater

    public Task AddDataFromRawSnapshotsAsync(IProgressId progressId, string[] rawSnapshotFiles, string sessionId,
      IReadOnlyDictionary<string, UnitTestPersistentElementId[]> snapshotGroupNamesToElementIds, bool isFinishingSession) =>
      Enqueue($"added {rawSnapshotFiles.Length} raw snapshot(s) to session '{sessionId}': {string.Join(", ", snapshotGroupNamesToElementIds.Keys)}", () =>
      {
        if (!Sessions.TryGetValue(sessionId, out var tests)) Sessions[sessionId] = tests = new Dictionary<UnitTestPersistentElementId, bool>();
        foreach (var elementId in snapshotGroupNamesToElementIds.Values.SelectMany(ids => ids))
          tests[elementId] = true;
      }, () => mySignals.Fire(ourCoverageDataChanged));

    public Task AddDataFromAssembliesAsync(IProgressId progressId, string[] assemblyFiles, CoverageFilterSet coverageFilters, AttributeFilterSet attributeFilters) =>
      Enqueue("added assemblies " + string.Join(", ", assemblyFiles), () =>
      {
        foreach (var tests in Sessions.Values)
          foreach (var test in tests.Keys.ToList())
            tests[test] = false;
      }, () => mySignals.Fire(ourCoverageDataChanged));

    public Task ApplyFiltersAsync(IProgressId progressId, CoverageFilterSet coverageFilters, AttributeFilterSet attributeFilters) =>
      Enqueue($"applied filters {coverageFilters}; {attributeFilters}", () =>
      {
        CoverageFilters = coverageFilters;
      });

    public Task RemoveSessionDataAsync(IProgressId progressId, string sessionId) =>
      Enqueue("removed session " + sessionId, () => Sessions.Remove(sessionId));

    public Task RemoveElementsDataAsync(IProgressId progressId, string sessionId, UnitTestPersistentElementId[] elementIds) =>
      Enqueue($"removed {string.Join(", ", elementIds.Select(id => id.ToString()))} of session {sessionId}", () =>
      {
        if (Sessions.TryGetValue(sessionId, out var tests))
          foreach (var elementId in elementIds)
            tests.Remove(elementId);
      });

    public Task RemoveInvalidSessionsDataAsync(IProgressId progressId, string[] validSessionIds) =>
      Enqueue("kept sessions " + string.Join(", ", validSessionIds), () =>
      {
        foreach (var sessionId in Sessions.Keys.Except(validSessionIds).ToList())
          Sessions.Remove(sessionId);
      });

    public void SetIgnoreTargetFrameworksWhenMatchingModules(bool ignore) => IgnoreTargetFrameworks = ignore;

    public Task WhenIdle()
    {
      lock (myLock) return myQueue.ContinueWith(_ => { });
    }

    // IWorkspaceSnapshotManager

    public void SetSnapshotPersistenceMode(SnapshotPersistenceMode mode) => PersistenceMode = mode;

    public Task OpenOrCreateCumulativeSnapshotAsync(string indexFile, bool createNew, IProgressId progressId) =>
      Enqueue((createNew ? "created " : "opened ") + indexFile, () =>
      {
        if (createNew)
          File.WriteAllText(indexFile, SnapshotHeader + Environment.NewLine);
        else if (!File.ReadAllText(indexFile).StartsWith(SnapshotHeader))
          throw new InvalidDataException("Corrupt cumulative snapshot " + indexFile);
        SnapshotIndexFile = indexFile;
      }, () => SnapshotContainer.Value =
        new SnapshotClientModelContainer(mySnapshotLifetimes.Next(), myHostComponents, new object[] {this}, mySnapshotComponentAssemblies));

    // IWorkspaceSignalReceiver

    public void Advise(Lifetime lifetime, WorkspaceSignalId signalId, Action handler) =>
      mySignals.Advise(lifetime, fired => { if (Equals(fired, signalId)) handler(); });

    // ITestCoverageDataStatusChecker

    public bool CoverageDataIsUpToDate(UnitTestSessionTestId testId)
    {
      lock (myLock)
        return Sessions.TryGetValue(testId.SessionId, out var tests) && tests.TryGetValue(testId.ElementId, out var upToDate) && upToDate;
    }

    public WorkspaceSignalId GetCoverageDataChangedSignalId() => ourCoverageDataChanged;

    // ISourceCodeToCoverageTreeMapper

    public CoverageNodeId TryFindCoverageNode(SourceCodeInfo sourceCodeInfo)
    {
      lock (myLock) return myNodes.TryGetValue(Key(sourceCodeInfo), out var nodeId) ? nodeId : null;
    }

    // INamespaceGroupingConfigurator

    public void SetGroupingEnabled(bool enabled) => GroupingEnabled = enabled;

    // IPathMappingRootConsumer

    public void SetPathMappingRoot(string pathMappingRoot) => PathMappingRoot = pathMappingRoot;

    // IWorkspaceContext: the workspace of solution coverage

    public string WorkspaceKind => SolutionCoverageWorkspaceContextEx.SolutionCoverageWorkspaceKind;

    public DocumentStatementsInfo TryGetDocumentStatements(FileSystemPath filePath)
    {
      lock (myLock) return myStatements.TryGetValue(filePath, out var statements) ? statements : null;
    }
  }
}
