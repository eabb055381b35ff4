// Stand-in for the profiler's snapshot reader (the snapshot files the native profiler core writes and the data access
// that reads them, which no part holds): a performance snapshot is the call tree given to it (PerformanceSnapshot of
// SnapshotCall roots); its data for a snapshot's container are the call tree and the top methods worked out from that
// tree, empty filters, and a navigation that finds no code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Common.Util.FormattedText;
using JetBrains.Common.Util.Remoting;
using JetBrains.Common.Util.TreeStructure;
using JetBrains.Common.Util.Units;
using JetBrains.DataFlow;
using JetBrains.DotTrace.DataStructures.CallTree;
using JetBrains.DotTrace.DataStructures.CallTree.Backend;
using JetBrains.DotTrace.DataStructures.Filters;
using JetBrains.DotTrace.DataStructures.Navigation;
using JetBrains.DotTrace.DataStructures.Other.Payloads;
using JetBrains.DotTrace.DataStructures.Snapshot;
using JetBrains.DotTrace.Features.Filtration;
using JetBrains.DotTrace.Features.Filtration.InstantiatedFilters;
using JetBrains.DotTrace.Features.Metadata;
using JetBrains.DotTrace.Features.SnapshotComponents.Local.Common.CallTree;
using JetBrains.DotTrace.Features.SnapshotComponents.Local.Common.Filters;
using JetBrains.DotTrace.Features.SnapshotSelector.Selectors.DalAdapters;
using JetBrains.DotTrace.Features.TopMethods;
using JetBrains.Lifetimes;

namespace JetBrains.DotTrace.Features.SnapshotComponents
{
  /// <summary>A call of a snapshot's call tree: its function, its time with its callees, and the calls it made.</summary>
  public sealed class SnapshotCall
  {
    /// <summary>
    /// With no calls passed, params yields an empty array, so a leaf's Calls is empty rather than
    /// null.
    /// </summary>
    public SnapshotCall(string function, string type, double milliseconds, bool isSystem = false, params SnapshotCall[] calls)
    {
      Function = function;
      Type = type;
      Milliseconds = milliseconds;
      IsSystem = isSystem;
      Calls = calls;
    }

    public string Function { get; }
    public string Type { get; }
    public double Milliseconds { get; }
    public bool IsSystem { get; }
    public IReadOnlyList<SnapshotCall> Calls { get; }

    /// <summary>
    /// Own time is the call's time minus its callees' times; for a 100 ms call with callees of 30
    /// and 50 ms it is 20 ms.
    /// </summary>
    public double OwnMilliseconds => Milliseconds - Calls.Sum(c => c.Milliseconds);
  }

  /// <summary>
  /// A performance snapshot as the snapshot reader gives it: the call tree given to it. Its data for a container are
  /// the call tree, its top methods, its call tree panel and filters, and navigation (which finds no code).
  /// </summary>
  public sealed class PerformanceSnapshot
  {
    public PerformanceSnapshot(params SnapshotCall[] roots)
    {
      Roots = roots;
    }

    public IReadOnlyList<SnapshotCall> Roots { get; }

    public IEnumerable<object> Read(Lifetime lifetime)
    {
      // One call-tree instance backs both the tree provider and the panel model, so expansion and
      // selection made through either one are seen by the other.
      var callTree = new SnapshotCallTree(this);
      // The filters hold no items, and their button action does nothing.
      var filters = new InstantiatedFilters(true, new ButtonWithIconModel(() => { }), new FilterItem[0], new IInstantiatedEnumFilter[0],
        new EnumFilterPanelModel<bool>[0]);
      return new object[]
      {
        this,
        new ProviderContainer<ICallTree>(DataProviders.Create<ICallTree>(callTree)),
        new SnapshotTopMethods(this),
        new CallTreePanelModel(callTree, DataProviders.Create(false)),
        new NoNavigation(),
        new DataContainer<IRemotablePair<DataPipeLifetime>>(new RemotablePair<DataPipeLifetime>(new DataPipeLifetime(lifetime))),
        new ClearFiltersModelBuilder(DataProviders.Create<Action>(() => { }), DataProviders.Create(0)),
        new DataContainer<InstantiatedFilters>(filters),
        new DataContainer<RawPayloadPresenter>(new RawPayloadPresenter(SnapshotCallTree.FormatPayload)),
        new DataContainer<FilterPresentationMode>(FilterPresentationMode.Names),
        new AnalysisSubjects(),
        new MethodPrinter(),
        new ProviderContainer<IAccessor<IMetadataReaderMerged>>(DataProviders.Null<IAccessor<IMetadataReaderMerged>>()),
      };
    }

    private sealed class NoNavigation : INavigateToCode
    {
      /// <summary>
      /// CanNavigate is false for every function, and Navigate has no effect.
      /// </summary>
      public bool CanNavigate(FunctionUIDm function) => false;

      public void Navigate(FunctionUIDm function)
      {
      }
    }

    private sealed class AnalysisSubjects : IAnalysisSubjectContainer
    {
      /// <summary>
      /// The group of analysis subjects starts with no items under the title "Events".
      /// </summary>
      public AnalysisSubjectsModel AnalysisSubjectGroup { get; } = new AnalysisSubjectsModel(new FilterItem[0], "Events");
    }

    private sealed class MethodPrinter : IMethodPrinter
    {
    }
  }

  /// <summary>The call tree of a snapshot as a view shows it: a root over the snapshot's roots, each node expandable.</summary>
  public sealed class SnapshotCallTree : ICallTree, ITreeListStructureProvider<ICallTreeNodeViewModel>, IRootStack
  {
    /// <summary>
    /// Maps each node to its child nodes; the Node constructor fills it for the whole tree at once,
    /// and its keys also serve as the set of all nodes when Select clears selection.
    /// </summary>
    private readonly Dictionary<ICallTreeNodeViewModel, List<ICallTreeNodeViewModel>> myChildren =
      new Dictionary<ICallTreeNodeViewModel, List<ICallTreeNodeViewModel>>();

    private readonly IDataController<bool> myIsBacktrace = DataProviders.Create(false);
    private readonly IDataController<ICallTreeNodeViewModel> mySelectedNode;

    public SnapshotCallTree(PerformanceSnapshot snapshot)
    {
      // Every node's percentage is relative to this sum of the roots' times.
      var total = snapshot.Roots.Sum(r => r.Milliseconds);
      var functions = new Dictionary<string, int>();
      // A synthetic "All calls" node with a null type holds the roots and the total time, so it
      // shows 100%; with roots of 300 and 100 ms it is 400 ms, and the 100 ms root shows 25%.
      var root = new Node(this, new SnapshotCall("All calls", null, total, false, snapshot.Roots.ToArray()), total, functions);
      Root = root;
      // The root starts as the selected node and is expanded, although its own IsSelected flag
      // stays false.
      mySelectedNode = DataProviders.Create<ICallTreeNodeViewModel>(root);
      root.IsExpandedValue = true;
    }

    public ICallTreeNodeViewModel Root { get; }
    public CallTreePath RootPrefix => new CallTreePath();
    public bool IsBacktrace => myIsBacktrace.Value;
    public ITreeListStructureProvider<ICallTreeNodeViewModel> StructureProvider => this;
    public IDataProvider<ICallTreeNodeViewModel> SelectedNode => mySelectedNode;
    public ISignal<NodeUpdatedEventArgs<ICallTreeNodeViewModel>> NodeUpdated { get; } = new Signal<NodeUpdatedEventArgs<ICallTreeNodeViewModel>>("NodeUpdated");

    IDataProvider<bool> IRootStack.IsBacktrace => myIsBacktrace;

    /// <summary>
    /// A node that is not in the map reports no children, and GetChildren returns a new empty list
    /// for it.
    /// </summary>
    public bool HasChildren(ICallTreeNodeViewModel node) => myChildren.TryGetValue(node, out var children) && children.Count > 0;

    public IList<ICallTreeNodeViewModel> GetChildren(ICallTreeNodeViewModel node) => myChildren.TryGetValue(node, out var children) ? children : new List<ICallTreeNodeViewModel>();

    /// <summary>
    /// The cast throws for any node not built by this tree, because Node is private to it.
    /// </summary>
    public void SetIsExpanded(ICallTreeNodeViewModel node, bool isExpanded)
    {
      ((Node) node).IsExpandedValue = isExpanded;
      NodeUpdated.Fire(new NodeUpdatedEventArgs<ICallTreeNodeViewModel>(node, null, null, -1));
    }

    /// <summary>
    /// Only the flag changes; the tree's structure and children stay the same in either direction.
    /// </summary>
    public void ChangeDirection(bool isBacktrace) => myIsBacktrace.Value = isBacktrace;

    public void ChangeAsyncContinuationAggregation(bool aggregate)
    {
    }

    public void ChangeAsyncAwaitsAggregation(bool aggregate)
    {
    }

    /// <summary>
    /// Formats in the invariant culture with no decimals, so 1234.6 becomes "1,235 ms".
    /// </summary>
    internal static string FormatPayload(double milliseconds) => milliseconds.ToString("N0", CultureInfo.InvariantCulture) + " ms";

    /// <summary>
    /// Every other node's flag is cleared before the node is published, so at most one node stays
    /// flagged; setting the chosen node's own flag is left to the IsSelected setter, which does it
    /// first.
    /// </summary>
    private void Select(Node node)
    {
      foreach (var other in myChildren.Keys.OfType<Node>().Where(n => n != node))
        other.IsSelectedValue = false;
      mySelectedNode.Value = node;
    }

    private sealed class Node : ICallTreeNodeViewModel
    {
      private readonly SnapshotCallTree myTree;

      public Node(SnapshotCallTree tree, SnapshotCall call, double total, Dictionary<string, int> functions)
      {
        myTree = tree;
        Call = call;
        // Calls with the same type and function share one id wherever they sit in the tree; ids
        // count up from 1 in the order nodes are built, with each parent before its children, so
        // "All calls", keyed ".All calls", gets 1.
        var key = call.Type + "." + call.Function;
        if (!functions.TryGetValue(key, out var id))
          functions[key] = id = functions.Count + 1;
        Fuid = new FunctionUIDm(id);
        // Without a type there is no long name, only the short function name.
        NamePair = new NamePair(new FormattedText(call.Function), call.Type == null ? null : new FormattedText(call.Type + "." + call.Function));
        // A total of 0 gives 0% instead of dividing by zero.
        Percents = new Percents(total == 0 ? 0 : call.Milliseconds * 100 / total);
        // The node's children are built recursively at once, so the whole tree exists as soon as
        // the root's constructor returns.
        tree.myChildren[this] = call.Calls.Select(c => (ICallTreeNodeViewModel) new Node(tree, c, total, functions)).ToList();
      }

      public SnapshotCall Call { get; }
      public FunctionUIDm Fuid { get; }
      public NamePair NamePair { get; }
      public Percents Percents { get; }
      public object FormattedPayload => FormatPayload(Call.Milliseconds);
      public object ExcludedPayload => null;
      public bool ShowExcludedPayload => false;
      public bool IsPrefixNode => false;
      public bool IsSystem => Call.IsSystem;
      public bool IsStrokeOut => false;
      public bool IsSystemFoldable => false;
      public bool IsRecursiveFoldable => false;
      /// <summary>
      /// These can be set, but since both foldable flags are false, nothing here acts on them.
      /// </summary>
      public bool IsSystemFolded { get; set; }
      public bool IsRecursiveFolded { get; set; }
      internal bool IsExpandedValue;
      internal bool IsSelectedValue;

      public bool IsSelected
      {
        get => IsSelectedValue;
        set
        {
          IsSelectedValue = value;
          // Setting the flag to false only clears this node's own flag and leaves SelectedNode
          // unchanged.
          if (value) myTree.Select(this);
        }
      }

      public bool IsExpanded => IsExpandedValue;
      public bool IsExpandable => Call.Calls.Count > 0;

      public override string ToString() => $"{Percents} % {NamePair.ShortName} {FormattedPayload}";
    }
  }

  /// <summary>The functions of a snapshot's calls by their own time (or time with callees), greatest first, as the top methods show them.</summary>
  public sealed class SnapshotTopMethods : ITopMethodsModel
  {
    /// <summary>
    /// The list is null until Update replaces it.
    /// </summary>
    private readonly IDataController<MethodListModel> myMethods = DataProviders.Create<MethodListModel>(null);
    private readonly IReadOnlyList<(SnapshotCall Call, double Own, double Total)> myFunctions;
    private readonly double myTotal;

    public SnapshotTopMethods(PerformanceSnapshot snapshot)
    {
      // This uses the same total as the call tree, so the two views' percentages agree.
      myTotal = snapshot.Roots.Sum(r => r.Milliseconds);
      var all = new List<SnapshotCall>();
      // Walks each root depth-first and collects every call, parents before their children.
      void Collect(SnapshotCall call)
      {
        all.Add(call);
        foreach (var child in call.Calls) Collect(child);
      }
      foreach (var root in snapshot.Roots) Collect(root);
      // Calls are grouped by type and function, and the first occurrence stands for the group; a
      // function that calls itself counts the nested time again in its Total, for example A of 100
      // ms calling A of 60 ms gives a Total of 160 and an Own of 40+60 = 100.
      myFunctions = all.GroupBy(c => c.Type + "." + c.Function)
        .Select(g => (g.First(), g.Sum(c => c.OwnMilliseconds), g.Sum(c => c.Milliseconds))).ToList();
      // Lifetime.Eternal keeps these subscriptions for as long as the controllers exist.
      SortByTotal.Advise(Lifetime.Eternal, _ => Update());
      Search.Advise(Lifetime.Eternal, _ => Update());
    }

    public IDataController<bool> IsActive { get; } = DataProviders.Create(false);
    public IDataController<bool> FollowCallTree { get; } = DataProviders.Create(false);
    public IDataController<bool> SortByTotal { get; } = DataProviders.Create(false);
    public IDataController<string> Search { get; } = DataProviders.Create("");
    public IDataProvider<bool> AreCalculatedForSelection { get; } = DataProviders.Create(false);
    public IDataProvider<bool> AreSystemFunctionsShown { get; } = DataProviders.Create(true);
    public IDataProvider<CallTreePath> CallTreePrefix { get; } = DataProviders.Create(new CallTreePath());
    public IDataProvider<bool> HideSystemFunctionsButtonState { get; } = DataProviders.Create(false);
    public Action<bool> HideSystemFunctionsButtonCallback => _ => { };
    public IDataProvider<string> RootMethodName { get; } = DataProviders.Null<string>();
    public IDataProvider<string> NoItemsText { get; } = DataProviders.Create("No methods");
    public DeferredProgressModel ProgressModel { get; } = new DeferredProgressModel(DataProviders.Create(false));
    public IDataProvider<MethodListModel> MethodsListModel => myMethods;

    private void Update()
    {
      var byTotal = SortByTotal.Value;
      // A null search counts as empty, which matches every function because IndexOf of an empty
      // string is 0.
      var search = Search.Value ?? "";
      // Ids are renumbered from 1 in display order on every update and do not match the call
      // tree's function ids.
      var id = 0;
      // The percentage follows the chosen sort metric: an Own of 50 ms out of a 200 ms total shows
      // 25%.
      myMethods.Value = new MethodListModel(myFunctions
        .Where(f => f.Call.Function.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
        .OrderByDescending(f => byTotal ? f.Total : f.Own)
        .Select(f => new MethodsListItemModel(new FunctionUIDm(++id), new NamePair(new FormattedText(f.Call.Function),
            f.Call.Type == null ? null : new FormattedText(f.Call.Type + "." + f.Call.Function)), f.Call.IsSystem,
          new Percents(myTotal == 0 ? 0 : (byTotal ? f.Total : f.Own) * 100 / myTotal), SnapshotCallTree.FormatPayload(f.Own),
          SnapshotCallTree.FormatPayload(f.Total)))
        .ToList());
    }
  }
}
