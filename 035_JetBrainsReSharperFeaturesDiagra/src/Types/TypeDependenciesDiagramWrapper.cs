/*
 * Shows a graph of type dependencies in a yFiles graph control hosted in a WPF control, with
 * theme-dependent styles for type nodes, for project-folder, namespace and assembly group nodes,
 * and for each kind of dependency edge. Full and partial layouts run on a CopiedLayoutIGraph
 * inside a background shell task. A continuation on the guarded main-thread scheduler then morphs
 * the displayed graph to the result and animates the viewport. The shared myIsLayouting flag stops
 * a new layout from starting while another is pending. Hover tooltips, double-click navigation and
 * drag/drop are wired in InitializeInputMode, and tooltip content is built under the solution read
 * lock once all documents are committed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using JetBrains.Annotations;
using JetBrains.Application.Icons;
using JetBrains.Application.Settings;
using JetBrains.Application.Threading;
using JetBrains.Application.Threading.Tasks;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.ActionsRevised.Handlers;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Components.Theming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.DataFlow;
using JetBrains.Diagramming.Wrapper;
using JetBrains.IDE;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.DataContext;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;
using JetBrains.ReSharper.Feature.Services.Diagrams;
using JetBrains.ReSharper.Feature.Services.Navigation;
using JetBrains.ReSharper.Feature.Services.Navigation.NavigationExtensions;
using JetBrains.ReSharper.Feature.Services.Util;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Utils;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph.Impl;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeElementsDependencies;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.ReSharper.Features.Diagramming.Types.UI;
using JetBrains.ReSharper.Features.Diagramming.Types.UI.Tooltip;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Files;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.Extensions;
using JetBrains.UI.RichText;
using JetBrains.Util;
using JetBrains.Util.Logging;
using yWorks.Canvas;
using yWorks.Canvas.Animation;
using yWorks.Canvas.Geometry;
using yWorks.Canvas.Geometry.Structs;
using yWorks.Canvas.Input;
using yWorks.Canvas.Model;
using yWorks.yFiles.Algorithms;
using yWorks.yFiles.Algorithms.Util;
using yWorks.yFiles.Layout;
using yWorks.yFiles.Layout.Grouping;
using yWorks.yFiles.Layout.Hierarchic;
using yWorks.yFiles.Layout.Hierarchic.Incremental;
using yWorks.yFiles.Layout.Organic;
using yWorks.yFiles.Layout.Orthogonal;
using yWorks.yFiles.Layout.Partial;
using yWorks.yFiles.Layout.Router.Polyline;
using yWorks.yFiles.UI;
using yWorks.yFiles.UI.Animation;
using yWorks.yFiles.UI.Drawing;
using yWorks.yFiles.UI.Input;
using yWorks.yFiles.UI.Model;
using yWorks.yFiles.UI.LabelModels;
using yWorks.yFiles.Util.Geom;
using DefaultArrow = yWorks.yFiles.UI.Drawing.DefaultArrow;
using Graph = yWorks.yFiles.Algorithms.Graph;
using GraphChange = JetBrains.Application.UI.Diagramming.API.GraphChange;
using IDiagramGraphEdge = JetBrains.Application.UI.Diagramming.API.IDiagramGraphEdge;
using IDiagramGraphElement = JetBrains.Application.UI.Diagramming.API.IDiagramGraphElement;
using IDiagramGraphNode = JetBrains.Application.UI.Diagramming.API.IDiagramGraphNode;
using IDiagramGroupNode = JetBrains.Application.UI.Diagramming.API.IDiagramGroupNode;
using IEdge = yWorks.yFiles.UI.Model.IEdge;
using INode = yWorks.yFiles.UI.Model.INode;
using PolylineEdgeStyle = yWorks.yFiles.UI.Drawing.PolylineEdgeStyle;
using RectD = yWorks.Canvas.Geometry.Structs.RectD;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
  /// <summary>
  /// Fills in the hooks of YFilesGraphWrapperBase for type-dependency diagrams: node and edge
  /// styling, labels, tooltips, reparenting and the layout passes. Several members are inherited
  /// from the base (myInputMode, myCurrentFoldingGraph, FullGraph, myGroupNodes,
  /// myIncrementalNodes), and their meaning comes from it.
  /// </summary>
  public class TypeDependenciesDiagramWrapper : YFilesGraphWrapperBase
  {
    /// <summary>
    /// Tag value that GetNodeLabelStyle compares with Equals to choose ComponentLabelStyle; a label
    /// with any other tag, or no tag, gets the base label style.
    /// </summary>
    private const string ComponentLabelTag = "componentLabelTag";
    /// <summary>
    /// In the code shown here this constant is read only in GetNamespaceLevelBorderColor, where it
    /// is used as all three RGB channels of the dark-theme colour for five or more levels from the
    /// bottom.
    /// </summary>
    private const int mySafeTotalNodesCount = 25;
    private const int myNestedNodesCountToInitiallyCollapse = 3;
    private MoveToFolderHelper myMoveToFolderHelper;
    private PopupHelper myPopupHelper;
    /// <summary>
    /// Holds the DiagramSettings.AllowDragNDrop value read in the constructor or written through
    /// the ReparentingAllowed setter; the public getter also requires the move-to-folder helper to
    /// agree.
    /// </summary>
    private bool myReparentingAllowed;
    /// <summary>
    /// Created in InitializeControl and cleared in DisposeResources; GraphControl and WindowControl
    /// return null whenever it is null.
    /// </summary>
    private TypeDependenciesControl myTypeDependenciesControl;
    /// <summary>
    /// Assigned in InitializeEdgeStyle and returned by GetEdgeStyle for ReturnType dependencies.
    /// </summary>
    internal PolylineEdgeStyle ReturnTypeEdgeStyle;
    [NotNull] private readonly ProjectModelElementPresentationService myProjectModelPresentationService;
    private ISolution mySolution;
    [NotNull] protected readonly IThemedIconManager myThemedIconManager;

    /// <summary>
    /// Raised by DropHandler with the original event args; after the subscribers return, the
    /// handler still sets Effects to None and Handled to true.
    /// </summary>
    public event EventHandler<DragEventArgs> OnDrop;

    /// <summary>
    /// Reads the drag-and-drop setting and caches shell components; none of this touches the graph
    /// control, which is created later in InitializeControl.
    /// </summary>
    public TypeDependenciesDiagramWrapper([NotNull] IDiagramGraph graph, Lifetime lifetime,
      IActionBarManager actionBarManager, IUIApplication uiApplication, ISolution solution)
      : base(graph, lifetime, actionBarManager, uiApplication, Shell.Instance.GetComponent<IColorThemeManager>())
    {
      myProjectModelPresentationService = Shell.Instance.GetComponent<ProjectModelElementPresentationService>();
      // The setting is read through the solution's data context, so a solution-level value wins
      // over the application-wide one that the ReparentingAllowed setter writes.
      myReparentingAllowed =
        Shell.Instance.GetComponent<ISettingsStore>().GetValue(solution.ToDataContext(),
          (DiagramSettings s) => s.AllowDragNDrop, null);
      mySolution = solution;
      myThemedIconManager = uiApplication.Theming;
      // Cleared here so that LayoutAll is not blocked; callers can set it later to stop full
      // layouts.
      LayoutingLocked = false;
      myRequirementsManager = Shell.Instance.GetComponent<RequirementsManager>();
    }

    /// <summary>
    /// Write-only; while it is null QueryItemToolTip returns without marking the event handled, so
    /// hovering shows no diagram tooltips.
    /// </summary>
    public PopupHelper PopupHelper
    {
      set { myPopupHelper = value; }
    }

    /// <summary>
    /// Reroutes only the edges touching the affected nodes. Every node is marked non-partial, so
    /// all nodes keep their positions, and the collected edges are marked partial for the
    /// PartialLayouter. The result is computed on a copy in the background and then morphed onto
    /// the screen over half a second.
    /// </summary>
    public override void LayoutEdgesAtNodes(List<INode> affectedNodes)
    {
      // A layout is already pending; the flag is cleared only in the continuation below, so this
      // call is dropped and not queued.
      if (myIsLayouting)
        return;

      var edges = new JetHashSet<IEdge>();

      var partialNodeMapper =
        GraphControl.Graph.MapperRegistry.GetMapper<INode, bool>(PartialLayouter.PartialNodesDpKey);
      var partialEdgeMapper =
        GraphControl.Graph.MapperRegistry.GetMapper<IEdge, bool>(PartialLayouter.PartialEdgesDpKey);

      // Clears every node's partial flag, including flags left by LayoutIncrementalInternal, so no
      // node is moved by this pass.
      foreach (var node in GraphControl.Graph.Nodes)
        partialNodeMapper[node] = false;
      foreach (var node in affectedNodes)
      {
        edges.AddRange(GraphControl.Graph.EdgesAt(node));
        // Also collects edges at the children of the node in the folding hierarchy, so edges
        // attached inside an affected group are rerouted as well.
        var innerNodes = myCurrentFoldingGraph.Hierarchy.GetChildren(node);
        foreach (var cnode in innerNodes)
          edges.AddRange(GraphControl.Graph.EdgesAt(cnode));
      }
      foreach (var edge in edges)
        partialEdgeMapper[edge] = true;

      // RouteAllEdges with partial edge flags still limits rerouting to the flagged edges in the
      // partial pass; the minimum node distance of 20 is wider than the 5 used by
      // LayoutIncrementalInternal.
      var router = PolylineEdgeRouter();
      router.Scope = yWorks.yFiles.Layout.Router.Scope.RouteAllEdges;
      var partialLayouter = new PartialLayouter
      {
        EdgeRouter = router,
        OptimizeOrientation = true,
        ConsiderNodeAlignment = true,
        MinimalNodeDistance = 20,
        LayoutOrientation = PartialLayoutOrientation.BottomToTop
      };
      // Set before the task is created so that a second call made while the task is queued returns
      // at the guard above.
      myIsLayouting = true;
      // The layout runs on a copy so the background thread never writes to the displayed graph;
      // LayoutMorpher later copies the computed geometry back on the main thread.
      var layoutGraph = new CopiedLayoutIGraph(GraphControl.Graph);

      var taskHost = Shell.Instance.GetComponent<JetBrains.Application.Threading.IShellLocks>().Tasks;
      // The second delegate tells the task host to skip the work once the wrapper's lifetime has
      // ended.
      var layoutTask = taskHost.Create(Lifetime, () =>
      {
        partialLayouter.DoLayout(layoutGraph);
      }, () => Lifetime.IsTerminated);

      // Runs on the guarded main-thread scheduler because it changes mapper values, graph geometry
      // and WPF state.
      layoutTask.ContinueWith(task1 =>
      {
        // Clears the edge flags so that the next partial pass does not also reroute these edges.
        foreach (var edge in edges)
          partialEdgeMapper[edge] = false;
        var animation1 = new LayoutMorpher(GraphControl.Graph, layoutGraph, TimeSpan.FromSeconds(0.5));
        var layoutBounds = LayoutTool.GetBoundingBox(layoutGraph, layoutGraph.GetNodeCursor(), layoutGraph.GetEdgeCursor());
        var layoutGraphBounds = layoutBounds.ToRectD();
        var animation2 =
          new ViewportAnimation(GraphControl, layoutGraphBounds, TimeSpan.FromSeconds(0.5)) {MaximumTargetZoom = 1, TargetViewMargins = GraphControl.ContentMargins};
        var gmorphLayoutAnimation = new ParallelAnimation();
        gmorphLayoutAnimation.AddChild(animation1);
        gmorphLayoutAnimation.AddChild(animation2);
        var animator = new Animator(GraphControl);
        animator.Animate(new EasedAnimation(gmorphLayoutAnimation), delegate { GraphControl.UpdateContentRect(); });
        // Cleared as soon as the animation starts, not when it ends, so a new layout can begin
        // while the morph is still playing.
        myIsLayouting = false;
        GraphControl.UpdateContentRect();
      }, taskHost.GuardedMainThreadScheduler);

      // The task is created, given its continuation and only then started, so the continuation
      // cannot miss a task that finishes at once.
      TaskEx.Start(layoutTask, taskHost);
    }

    public JetBrains.ProjectModel.ISolution Solution
    {
      get { return mySolution; }
    }

    /// <summary>
    /// Sets a fixed background after the base styles: dark grey in the dark theme and white
    /// otherwise.
    /// </summary>
    public override void InitializeStyles()
    {
      base.InitializeStyles();
      if (IsDarkTheme)
      {
        GraphControl.Background = new SolidColorBrush(Color.FromRgb(38, 38, 38));
      }
      else
      {
        GraphControl.Background = new SolidColorBrush(Colors.White);
      }
    }

    [CanBeNull]
    public override GraphControl GraphControl
    {
      // Null before InitializeControl and after DisposeResources, so code that can run outside
      // that window must check it.
      get { return myTypeDependenciesControl == null ? null : myTypeDependenciesControl.GraphControl; }
    }

    public bool ReparentingAllowed
    {
      // The getter dereferences myMoveToFolderHelper, so it may be read only after
      // MoveToFolderHelper has been assigned; InitializeReparentingHandler checks for this before
      // reading it.
      get { return myReparentingAllowed && myMoveToFolderHelper.ReparentingAllowed(); }
      // Updates the stored flag, turns the input mode's reparent handler on or off, and writes the
      // choice to application-wide settings; the getter still returns false if the helper refuses.
      set
      {
        myReparentingAllowed = value;
        myInputMode.IsReparentNodeHandlerEnabled = value;
        var contextBoundStore =
          Shell.Instance.GetComponent<ISettingsStore>().BindToContextTransient(ContextRange.ApplicationWide);
        contextBoundStore.SetValue((DiagramSettings s) => s.AllowDragNDrop, value);
      }
    }

    /// <summary>
    /// Maps the selected canvas items back to diagram elements. Type nodes are reached through
    /// their presentation tag's Node; other items count only if their tag is itself an
    /// IDiagramGraphElement. Any other selected item is skipped.
    /// </summary>
    public override ICollection<IDiagramGraphElement> GetSelectedElements()
    {
      var selectedNodes = new LocalList<IDiagramGraphElement>();
      foreach (var item in Selection)
      {
        var nodePresentationTag = item.Tag as TypeElementNodePresetationTag;
        if (nodePresentationTag != null)
        {
          selectedNodes.Add(nodePresentationTag.Node);
        }
        else
        {
          var nodeTag = item.Tag as IDiagramGraphElement;
          if (nodeTag != null)
            selectedNodes.Add(nodeTag);
        }
      }
      var result = selectedNodes.ResultingList();
      return result;
    }

    public override Control WindowControl
    {
      get { return myTypeDependenciesControl; }
    }

    public MoveToFolderHelper MoveToFolderHelper
    {
      get { return myMoveToFolderHelper; }
      set
      {
        myMoveToFolderHelper = value;
        InitializeReparentingHandler();
      }
    }

    protected ILabelStyle GroupNodeIconLabelStyle { get; set; }

    protected ILabelStyle GroupNodeCloseLabel { get; set; }

    protected ILabelStyle ComponentLabelStyle { get; set; }

    protected ILabelStyle ReturnTypeLabelStyle { get; set; }

    /// <summary>
    /// Folded dummy edges are drawn with FoldedEdgeStyle and no arrow, so this must run after
    /// InitializeEdgeStyle has assigned that style.
    /// </summary>
    protected override IDummyEdgeConverter InitializeDummyEdgeConverter()
    {
      var converter = new TypeDependenciesDummyEdgeConverter
      {
        DummyEdgeStyle = FoldedEdgeStyle,
        UseArrow = false,
      };
      return converter;
    }

    /// <summary>
    /// fromBottom counts levels up from the deepest one. For example, with maxLevel 4, level 4
    /// gives 1 and level 1 gives 4. Values of 8 or more, and values of 0 or below when level
    /// exceeds maxLevel, use the default colour.
    /// </summary>
    protected override Color GetLevelBorderColor(int level, int maxLevel)
    {
      // Example: a project folder at level 2 in a grouping depth of 5 gives 5 - 2 + 1 = 4, which
      // is the fourth colour in the theme's table.
      int fromBottom = maxLevel - level + 1;
      
      if (IsDarkTheme)
      {
        switch (fromBottom)
        {
          case 1: return Color.FromRgb(0, 0, 0);
          case 2: return Color.FromRgb(18, 14, 8);
          case 3: return Color.FromRgb(22, 17, 11);
          case 4: return Color.FromRgb(26, 20, 14);
          case 5: return Color.FromRgb(29, 23, 17);
          case 6: return Color.FromRgb(33, 27, 21);
          case 7: return Color.FromRgb(37, 30, 24);
          case 8: return Color.FromRgb(41, 33, 27);
          default: return Color.FromRgb(41, 33, 27);
        }
      }
      
      switch (fromBottom)
      {
        case 1: return Color.FromRgb(255, 255, 255);
        case 2: return Color.FromRgb(255, 255, 255);
        case 3: return Color.FromRgb(254, 251, 248);
        case 4: return Color.FromRgb(252, 246, 240);
        case 5: return Color.FromRgb(251, 242, 233);
        case 6: return Color.FromRgb(250, 238, 225);
        case 7: return Color.FromRgb(248, 233, 218);
        case 8: return Color.FromRgb(247, 229, 210);
        default: return Color.FromRgb(247, 229, 210);
      }
    }

    /// <summary>
    /// Border colours for namespace groups, counted from the deepest level in the same way as
    /// GetLevelBorderColor, with a shorter table of five entries.
    /// </summary>
    private Color GetNamespaceLevelBorderColor(int level, int maxLevel)
    {
      int fromBottom = maxLevel - level + 1;
      
      if (IsDarkTheme)
      {
        switch (fromBottom)
        {
          case 1: return Color.FromRgb(0, 0, 0);
          case 2: return Color.FromRgb(0, 0, 0);
          case 3: return Color.FromRgb(0, 0, 0);
          case 4: return Color.FromRgb(12, 12, 12);
          case 5: return Color.FromRgb(mySafeTotalNodesCount, mySafeTotalNodesCount, mySafeTotalNodesCount);
          default: return Color.FromRgb(mySafeTotalNodesCount, mySafeTotalNodesCount, mySafeTotalNodesCount);
        }
      }
      
      // In the light theme the default case returns the case-4 grey, not the case-5 one.
      switch (fromBottom)
      {
        case 1: return Color.FromRgb(255, 255, 255);
        case 2: return Color.FromRgb(255, 255, 255);
        case 3: return Color.FromRgb(242, 242, 242);
        case 4: return Color.FromRgb(230, 230, 230);
        case 5: return Color.FromRgb(217, 217, 217);
        default: return Color.FromRgb(230, 230, 230);
      }
    }

    /// <summary>
    /// Disposes every collection-model item whose tag implements IDisposable before the base clears
    /// the graph, because the base clear would drop those tags without disposing them; nothing is
    /// disposed when no control exists.
    /// </summary>
    public override void ClearGraph()
    {
      if (GraphControl != null)
      {
        foreach (var item in GraphControl.Graph.CollectionModel)
        {
          var disposable = item.Tag as IDisposable;
          disposable?.Dispose();
        }
      }

      base.ClearGraph();
    }

    /// <summary>
    /// Background colours for project-folder groups, counted from the deepest level; in both themes
    /// the colour grows warmer and darker as fromBottom rises, up to 8.
    /// </summary>
    protected override Color GetLevelBackgroundColor(int level, int maxLevel)
    {
      int fromBottom = maxLevel - level + 1;
      
      if (IsDarkTheme)
      {
        switch (fromBottom)
        {
          case 1: return Color.FromRgb(38, 30, 18);
          case 2: return Color.FromRgb(41, 33, 21);
          case 3: return Color.FromRgb(45, 36, 25);
          case 4: return Color.FromRgb(48, 39, 28);
          case 5: return Color.FromRgb(51, 41, 31);
          case 6: return Color.FromRgb(54, 44, 34);
          case 7: return Color.FromRgb(58, 47, 38);
          case 8: return Color.FromRgb(61, 50, 41);
          default: return Color.FromRgb(61, 50, 41);
        }
      }
      
      switch (fromBottom)
      {
        case 1: return Color.FromRgb(250, 243, 235);
        case 2: return Color.FromRgb(248, 239, 228);
        case 3: return Color.FromRgb(247, 234, 221);
        case 4: return Color.FromRgb(245, 230, 214);
        case 5: return Color.FromRgb(243, 225, 206);
        case 6: return Color.FromRgb(241, 221, 199);
        case 7: return Color.FromRgb(240, 216, 192);
        case 8: return Color.FromRgb(238, 212, 185);
        default: return Color.FromRgb(238, 212, 185);
      }
    }

    /// <summary>
    /// Grey backgrounds for namespace groups, counted from the deepest level; used by GetNodeStyle
    /// together with GetNamespaceLevelBorderColor.
    /// </summary>
    protected Color GetNamespaceBackgroundColor(int level, int maxLevel)
    {
      int fromBottom = maxLevel - level + 1;
      
      if (IsDarkTheme)
      {
        switch (fromBottom)
        {
          case 1: return Color.FromRgb(0, 0, 0);
          case 2: return Color.FromRgb(12, 12, 12);
          case 3: return Color.FromRgb(26, 26, 26);
          case 4: return Color.FromRgb(37, 37, 37);
          case 5: return Color.FromRgb(50, 50, 50);
          default: return Color.FromRgb(50, 50, 50);
        }
      }
      
      switch (fromBottom)
      {
        case 1: return Color.FromRgb(242, 242, 242);
        case 2: return Color.FromRgb(230, 230, 230);
        case 3: return Color.FromRgb(217, 217, 217);
        case 4: return Color.FromRgb(204, 204, 204);
        case 5: return Color.FromRgb(191, 191, 191);
        default: return Color.FromRgb(191, 191, 191);
      }
    }

    /// <summary>
    /// Builds tooltip content for edges, type nodes and collapsed group nodes. The event is marked
    /// handled at once, and the content is filled in later under nested read-lock callbacks, each
    /// giving the popup its own lifetime nested in the wrapper's lifetime.
    /// </summary>
    protected override void QueryItemToolTip(object sender, QueryItemToolTipEventArgs<IModelItem> eventArgs)
    {
      // Another handler has already supplied a tooltip, so it is left in place.
      if (eventArgs.Handled) return;
      
      if (myPopupHelper == null)
        return;
      // While one of this wrapper's popups is open, hovering again does not replace its content.
      if (MouseHoverInputMode.IsOurPopupShowing)
        return;

      var edge = eventArgs.Item as IEdge;
      var node = eventArgs.Item as INode;

      if (edge == null && node == null)
        return;
      // Marked handled before any content exists, so the control shows no default tooltip while
      // the queued work runs.
      eventArgs.Handled = true;
      
      // The outer read lock and ExecuteAfterCommitAllDocuments make sure PSI data matches the
      // editor before popup content is built from it.
      mySolution.Locks.ExecuteOrQueueReadLockEx("QueryItemToolTip", () =>
      {
        mySolution.GetPsiServices().Files.ExecuteAfterCommitAllDocuments(() =>
        {
            if (edge != null)
            {
              // A dummy edge stands in for several folded edges, so the popup lists the
              // ITypesRelationEdge tags of all its master edges, plus the diagram nodes at both
              // ends.
              if (myCurrentFoldingGraph.IsDummy(edge))
              {
                var diagramEdges = myCurrentFoldingGraph.GetMasterEdges(edge).SelectNotNull(edge1 => edge1.Tag as ITypesRelationEdge);
                mySolution.Locks.ExecuteOrQueueReadLockEx(Lifetime, "Fill Dummy Edge Popup", () =>
                {
                  // Each popup gets a new lifetime nested in the wrapper's lifetime and stored as
                  // CurrentPopupDefinition, which ties the popup content's lifetime to that
                  // definition.
                  var lifetimeDef = Lifetime.Define(Lifetime, "Popup lifetime definition");
                  MouseHoverInputMode.CurrentPopupDefinition = lifetimeDef;
                  // Edge popups use a hold of 500 before showing, while node popups use 200.
                  MouseHoverInputMode.HoldOnStart = 500;
                  var sourceNode = edge.GetSourceNode().Tag as IDiagramGraphNode;
                  var targetNode = edge.GetTargetNode().Tag as IDiagramGraphNode;
                  MouseHoverInputMode.Popup.Child = myPopupHelper.GetDummyEdgeToolTipContent(diagramEdges, lifetimeDef.Lifetime, sourceNode, targetNode);
                });
              }
              else
              {
                var typesRelationEdge = edge.Tag as ITypesRelationEdge;
                if (typesRelationEdge != null)
                {
                  mySolution.Locks.ExecuteOrQueueReadLockEx(Lifetime, "Fill Edge Popup", () =>
                  {
                    var lifetimeDef = Lifetime.Define(Lifetime, "Popup lifetime definition");
                    MouseHoverInputMode.CurrentPopupDefinition = lifetimeDef;
                    MouseHoverInputMode.HoldOnStart = 500;
                    MouseHoverInputMode.Popup.Child = myPopupHelper.GetToolTipContent(typesRelationEdge, lifetimeDef.Lifetime);
                  });
                }
              }
            }
            // An item is either an edge or a node, so the edge branch ends here; only node hovers
            // go past this point.
            if (node == null)
              return;

            // A type element node and a group node are handled by two separate checks, not an
            // else-branch, so a tag matching both would queue two popups.
            var typeElementNodePresetationTag = node.Tag as TypeElementNodePresetationTag;
            if (typeElementNodePresetationTag != null)
            {
              mySolution.Locks.ExecuteOrQueueReadLockEx(Lifetime, "Fill Node Popup", () =>
              {
                var lifetimeDef = Lifetime.Define(Lifetime, "Popup lifetime definition");
                MouseHoverInputMode.HoldOnStart = 200;

                MouseHoverInputMode.CurrentPopupDefinition = lifetimeDef;
                var popupContent = myPopupHelper.GetToolTipContent(typeElementNodePresetationTag.Node, lifetimeDef.Lifetime);
                // When the helper returns null the popup keeps its previous child.
                if (popupContent != null)
                  MouseHoverInputMode.Popup.Child = popupContent;
                // Only type node popups record the node's layout, presumably so the hover mode can
                // place the popup relative to the node.
                MouseHoverInputMode.CurrentNodeSizeD = node.Layout;
              });
            }
            var groupNode = node.Tag as IDiagramGroupNode;
            // Expanded groups show their contents directly, so only collapsed groups get a popup.
            if (groupNode != null && !myCurrentFoldingGraph.IsExpanded(node))
            {
              mySolution.Locks.ExecuteOrQueueReadLockEx(Lifetime, "Fill Node Popup", () =>
              {
                var lifetimeDef = Lifetime.Define(Lifetime, "Popup lifetime definition");
                MouseHoverInputMode.CurrentPopupDefinition = lifetimeDef;
                MouseHoverInputMode.HoldOnStart = 200;
                var popupContent = myPopupHelper.GetToolTipContent(groupNode, lifetimeDef.Lifetime);
                if (popupContent != null)
                  MouseHoverInputMode.Popup.Child = popupContent;
              });
            }
          
            return;
        });
      });
    }

    /// <summary>
    /// Installs the custom hover mode before the base input setup runs, then enables move
    /// constraints, the drop handler, double-click navigation and a custom orthogonal edge editing
    /// context.
    /// </summary>
    protected override void InitializeInputMode()
    {
      MouseHoverInputMode = new CustomMouseHoverInputMode(myEnvironment);
      myInputMode.MouseHoverInputMode = MouseHoverInputMode;

      base.InitializeInputMode();
      myInputMode.ConstrainNodeMoveHandler.Enabled = true;

      DragDrop.AddDropHandler(GraphControl, DropHandler);
      myInputMode.ItemDoubleClicked += OnItemDoubleClicked;
      myInputMode.OrthogonalEdgeEditingContext = new MyOrthogonalEdgeEditingContext();
    }

    /// <summary>
    /// Every node state (regular, faded, highlighted, instance) uses the same template-based style,
    /// so fading or highlighting a node does not change how it looks.
    /// </summary>
    protected override void InitializeItemNodesStyle()
    {
      base.InitializeItemNodesStyle();
      RegularItemNodeStyle = new NodeControlNodeStyle("TypeElementNodeTemplate");
      FadedNodeStyle = RegularItemNodeStyle;
      HighlightedNodeStyle = RegularItemNodeStyle;
      InstanceItemNodeStyle = RegularItemNodeStyle;
    }

    /// <summary>
    /// Builds the label styles from theme-dependent brushes, so it has to run after the theme is
    /// known.
    /// </summary>
    protected override void InitializeLabelsStyle()
    {
      base.InitializeLabelsStyle();
      // The System.Drawing.Font is created only to get its family Name; this group label style is
      // black in both themes.
      GroupNodeLabelStyle = new SimpleLabelStyle(new Typeface(new System.Drawing.Font(FamilyName, 30).Name), 30,
        Brushes.Black);
      
      var componentLabelBrush = IsDarkTheme? new SolidColorBrush(Color.FromRgb(0,0,0)): new SolidColorBrush(Color.FromRgb(174, 193, 174));
      
      ComponentLabelStyle = new SimpleLabelStyle(
              new Typeface(new FontFamily("Consolas"), FontStyles.Normal, FontWeights.Thin,
                  FontStretches.Condensed), 18, componentLabelBrush);
      // One SandwichLabelModel is shared, and AddLabel creates a fresh parameter from it for each
      // group label.
      GroupLabelModel = new SandwichLabelModel {TopOffset = -70};
      var aggregationWeightBrush = IsDarkTheme? new SolidColorBrush(Color.FromRgb(101,194,101)): new SolidColorBrush(Color.FromRgb(0, 131, 0));
      AggregationWeightStyle = new SimpleLabelStyle(
                       new Typeface(new FontFamily("Arial"), FontStyles.Italic, FontWeights.Light,
                           FontStretches.Normal), 20, aggregationWeightBrush);
            
      GroupNodeIconLabelStyle = new LabelControlLabelStyle {Template = "ProjectLabelTemplate"};
      GroupNodeCloseLabel = new LabelControlLabelStyle {Template = "LabelTemplateClose"};
    }
    
    /// <summary>
    /// Group nodes get a shape style wrapped in a collapsible decorator whose colours depend on the
    /// group kind and nesting level; type element nodes get the shared template style, and anything
    /// else falls back to the base.
    /// </summary>
    protected override INodeStyle GetNodeStyle(IDiagramGraphElement diagramNode, INode yNode)
    {
      var groupNode = diagramNode as IDiagramGroupNode;
      if (groupNode != null)
      {
        // These defaults, a rounded rectangle in theme grey, apply to any group kind not matched
        // below.
        var shape = ShapeNodeShape.RoundRectangle;
        var toggleStyle = myToggleButtonStyle;
        
        var backgoundColor = IsDarkTheme? Color.FromRgb(36,36,36): Color.FromRgb(242,242,242);
        var borderColor = IsDarkTheme?Color.FromRgb(0,0,0):Color.FromRgb(255,255,255);
        var borderThickness = 3;

        if (groupNode is AssemblyGroupNode)
        {
          backgoundColor = IsDarkTheme? Color.FromRgb(36,36,36): Color.FromRgb(242,242,242);
          borderColor = IsDarkTheme?Color.FromRgb(0,0,0):Color.FromRgb(255,255,255);
          toggleStyle = myToggleButtonStyleAssembly;
          shape = ShapeNodeShape.Rectangle;
        }
        else if (groupNode is ProjectFolderGroupNode)
        {
          var groupProjectFolderGroupNode = groupNode as ProjectFolderGroupNode;
          // A project folder that is a project from the user's view gets the project border colour
          // and a pen of width 2; other folders keep width 3 and a level-based border.
          if (groupProjectFolderGroupNode.ProjectFolder is IProject && ((IProject) groupProjectFolderGroupNode.ProjectFolder).IsProjectFromUserView())
          {
            borderColor = GetProjectBorderColor(groupNode.Level, ViewModelGraph.GroupingDepth);
            borderThickness = 2;
          }
          else
          {
            borderColor = GetLevelBorderColor(groupNode.Level, ViewModelGraph.GroupingDepth);
          }
          backgoundColor = GetLevelBackgroundColor(groupNode.Level, ViewModelGraph.GroupingDepth);
          shape = ShapeNodeShape.Rectangle;
        }
        else if (groupNode is NamespaceGroupNode)
        {
          borderColor = GetNamespaceLevelBorderColor(groupNode.Level, ViewModelGraph.GroupingDepth);
          backgoundColor = GetNamespaceBackgroundColor(groupNode.Level, ViewModelGraph.GroupingDepth);
          shape = ShapeNodeShape.Rectangle;
        }

        var shapeNodeStyle = new ShapeNodeStyle(shape, new Pen(new SolidColorBrush(borderColor), borderThickness), new SolidColorBrush(backgoundColor));
        // The decorator draws the collapse toggle with toggleStyle, and its renderer uses the same
        // level-based text colour as the group's header label.
        var style = new MyCollapsibleNodeStyleDecorator(shapeNodeStyle, new MyCollapsibleNodeStyleDecoratorRenderer(GetTextColor(groupNode.Level, ViewModelGraph.GroupingDepth)))
        {
          Insets = new InsetsD(50, 90, 50, 50),
          ButtonStyle = toggleStyle
        };
        return style;
      }

      var typeElementNode = diagramNode as ITypeElementNode;
      if (typeElementNode == null)
      {
        return base.GetNodeStyle(diagramNode, yNode);
      }

      return RegularItemNodeStyle;
    }

    /// <summary>
    /// Ignores both parameters: every project border is white in the dark theme and dark grey
    /// otherwise.
    /// </summary>
    private Color GetProjectBorderColor(int level, int groupingDepth)
    {
      if (IsDarkTheme)
        return Color.FromRgb(255, 255, 255);
      return  Colors.DarkGray;
    }

    /// <summary>
    /// Component labels are recognised by their tag string, not by the node type.
    /// </summary>
    protected override ILabelStyle GetNodeLabelStyle(IDiagramGraphElement node, ILabel label)
    {
      if (label.Tag != null && label.Tag.Equals(ComponentLabelTag))
      {
        return ComponentLabelStyle;
      }
      return base.GetNodeLabelStyle(node, label);
    }

    protected override INode CreateNodeOrGroup(IDiagramGraphElement node)
    {
      var nodeCreated = base.CreateNodeOrGroup(node);
      return nodeCreated;
    }

    /// <summary>
    /// Calls the base first and then drops the references, so later calls to GraphControl or
    /// WindowControl return null and not a control that has been torn down.
    /// </summary>
    protected override void DisposeResources()
    {
      base.DisposeResources();
      mySolution = null;
      myPopupHelper = null;
      myMoveToFolderHelper = null;
      myInputMode = null;
      myTypeDependenciesControl = null;
    }

    /// <summary>
    /// Creating the control makes GraphControl available; the control gets this wrapper as its
    /// argument.
    /// </summary>
    protected override void InitializeControl()
    {
      myTypeDependenciesControl = new TypeDependenciesControl(this);
    }

    /// <summary>
    /// RefreshLayoutInternal runs through a shell grouping event with a 0.5 second interval;
    /// LayoutersSelectionChanged fires it.
    /// </summary>
    protected override void InitializeLayoutEvents(Lifetime lifetime)
    {
      myDoLayoutGroupingEvent = Shell.Instance.Locks.GroupingEvents[GroupingConstants.ViewGroup].CreateEvent(lifetime, "TypeInheritanceRefreshLayout", TimeSpan.FromSeconds(0.5), RefreshLayoutInternal);
    }

    /// <summary>
    /// Replaces any registered layouters with a single bottom-to-top hierarchic layouter with
    /// orthogonal routing, and creates the signal that LayoutAll fires when it finishes.
    /// </summary>
    protected override void InitializeLayouters()
    {
      myLayouters.Clear();

      var layouter = new IncrementalHierarchicLayouter
      {
        LayoutOrientation = yWorks.yFiles.Layout.LayoutOrientation.BottomToTop,
        OrthogonalRouting = true,
      };
      
      var nodePlacer = new SimplexNodePlacer
      {
        BaryCenterMode = true
      };
      layouter.NodePlacer = nodePlacer;
      // Set after the placer is assigned to the layouter; this still takes effect because the
      // layouter holds the same placer object.
      nodePlacer.StraightenEdges = true;

      myLayouters.Add(layouter);

      LayoutFinishedSignal = new SimpleSignal(Lifetime, "Layout Finished");
    }

    /// <summary>
    /// Loads the resource dictionary and creates the busy overlay before base.Initialize runs, so
    /// the toggle styles and progress panel exist before the base initialization starts.
    /// </summary>
    protected override void Initialize()
    {
      // Return-type and aggregation labels in CreateEdge all share this one parameter: a distance
      // of 10 from the edge, with no auto-rotation.
      myEdgeLabelModelParameter = new RotatedSliderEdgeLabelModel
      {
        Distance = 10,
        AutoRotation = false,
        SideOfEdge = 0
      }.CreateModelParameter(1, 0.5);
      
      var resourceDict = new ResourceDictionary();
      resourceDict.BeginInit();
      // Pack URI for the XAML dictionary in the diagramming assembly; merging it into the
      // control's resources lets the template names used by node and label styles be found.
      var uri = new Uri("pack://application:,,,/JetBrains.ReSharper.Features.Diagramming;Component/src/Types/UI/DataTemplates.xaml");
      resourceDict.Source = uri;
      resourceDict.EndInit();
      this.GraphControl.Resources.MergedDictionaries.Add(resourceDict);
      // Resources are read by key and cast, so a missing key gives a null style and an entry of
      // another type throws InvalidCastException.
      myToggleButtonStyle = (Style)resourceDict["CollapsibleButtonStyle"];
      myToggleButtonStyleAssembly = (Style)resourceDict["CollapsibleButtonStyleAssembly"];
      
      myProgressRingStyle = (Style) resourceDict["MetroStyleProgressRing"];
      myProgressRing = new ProgressRing { Style = myProgressRingStyle, Visibility = Visibility.Visible, IsLarge = true, IsActive = true, IsEnabled = true};
      // This panel is the busy overlay that ShowBusyOverlay adds to the canvas and
      // RemoveBusyOverlay removes; reading LayoutInProgressTextBlock here creates the text block.
      myStackPanel = new StackPanel
      {
        Orientation = Orientation.Vertical, Background = Brushes.Transparent, Focusable = false,
        HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
      };
      myStackPanel.AddChild(myProgressRing);
      myStackPanel.AddChild(LayoutInProgressTextBlock);
      
      
      base.Initialize();
    }

    /// <summary>
    /// After the base builds the folded view, each group node in myGroupNodes is passed to
    /// CollapaseNodeIfNeeded, so the initial expansion state follows those rules.
    /// </summary>
    protected override void FoldGraph()
    {
      base.FoldGraph();
      SetupDefaultExpansion();
    }

    /// <summary>
    /// Type element nodes get a presentation tag that captures the icon manager and the current
    /// theme; GetSelectedElements, tooltips, sizing and the component adapter all read this tag.
    /// </summary>
    protected override void AssignTag(IDiagramGraphElement node, INode yNode)
    {
      var typeElementNode = node as TypeElementNode;
      if (typeElementNode != null)
      {
        var tag = new TypeElementNodePresetationTag(typeElementNode, myActionBarManager.ThemedIconManager, IsDarkTheme);
        yNode.Tag = tag;
      }
      else
      {
        base.AssignTag(node, yNode);
      }
    }

    /// <summary>
    /// Only group nodes get labels here: a 35 by 35 close button in the north-east corner plus a
    /// header label. Any other node gets no label from this method.
    /// </summary>
    protected override void AddLabel(IDiagramGraphElement node, INode yNode)
    {
      // Labels normally go to the full graph, but a collapsed group that is shown in the folding
      // view gets them on the view graph, so the collapsed node itself carries the header.
      IGraph nodeMap = FullGraph;
      if (node is IDiagramGroupNode)
      {
        if (myCurrentFoldingGraph.Graph.Contains(yNode) && !myCurrentFoldingGraph.IsExpanded(yNode))
          nodeMap = GraphControl.Graph;

        var labelModelParameter = GroupLabelModel.CreateModelParameter();

        nodeMap.AddLabel(yNode, InteriorLabelModel.NorthEast, GroupNodeCloseLabel, string.Empty,
                              new SizeD(35, 35), new ClosableNodeTag(node, this));
        
        var nodeAsProjectFolder = node as ProjectFolderGroupNode;
        
        if (nodeAsProjectFolder != null)
        {
          var projectFolder = new ProjectFolderNodeWrapper(nodeAsProjectFolder, myProjectModelPresentationService, myThemedIconManager, GetTextColor(nodeAsProjectFolder.Level, ViewModelGraph.GroupingDepth));
          nodeMap.AddLabel(yNode, labelModelParameter, GroupNodeIconLabelStyle, string.Empty,
            new SizeD(projectFolder.Text.Length * 20 + 40, 100), 
            projectFolder);
        }
        else
        {
          var nodeAsNamespace = node as NamespaceGroupNode;
          if (nodeAsNamespace != null)
          {
            var namespaceGroupNode = new NamespaceNodeWrapper(nodeAsNamespace, myThemedIconManager, GetTextColor(nodeAsNamespace.Level, ViewModelGraph.GroupingDepth));
            nodeMap.AddLabel(yNode, labelModelParameter, GroupNodeIconLabelStyle, string.Empty,
              new SizeD(namespaceGroupNode.Text.Length * 20 + 40, 100), 
              namespaceGroupNode);
          }
          else
          {
            var assemblyNode = node as AssemblyGroupNode;
            if (assemblyNode != null)
            {
              nodeMap.AddLabel(yNode, labelModelParameter, GroupNodeIconLabelStyle, string.Empty,
                new SizeD(800, 100), 
                new AssemblyGroupNodeWrapper(assemblyNode, myProjectModelPresentationService, myThemedIconManager, GetAssemblyTextColor() ));
            }
            else
            {
              // A group node that is neither a project folder, a namespace nor an assembly still
              // gets the close label added above, plus the base label.
              base.AddLabel(node, yNode);
            }
          }
        }
      }
    }

    /// <summary>
    /// Assembly headers use one fixed grey for each theme, matching the case-1 colour of
    /// GetTextColor.
    /// </summary>
    private Color GetAssemblyTextColor()
    {
      if (IsDarkTheme)
      {
        return Color.FromRgb(77, 77, 77);
      }
      else
      {
        return Color.FromRgb(179, 179, 179);
      }
    }

    /// <summary>
    /// Text colour for group headers and toggle renderers. Counting from the deepest level, the
    /// dark theme gets lighter (77 up to 128) and the light theme gets darker (179 down to 128), so
    /// both end at the same grey at five levels or more.
    /// </summary>
    private Color GetTextColor(int level, int maxLevel)
    {
      int fromBottom = maxLevel - level + 1;
      
      if (IsDarkTheme)
      {
        switch (fromBottom)
        {
          case 1: return Color.FromRgb(77,77,77);
          case 2: return Color.FromRgb(89, 89, 89);
          case 3: return Color.FromRgb(102, 102, 102);
          case 4: return Color.FromRgb(115, 115, 115);
          case 5: return Color.FromRgb(128, 128, 128);
          default: return Color.FromRgb(128, 128, 128);
        }
      }
      else
      {
        switch (fromBottom)
        {
          case 1: return Color.FromRgb(179, 179, 179);
          case 2: return Color.FromRgb(166, 166, 166);
          case 3: return Color.FromRgb(153, 153, 153);
          case 4: return Color.FromRgb(140, 140, 140);
          case 5: return Color.FromRgb(128, 128, 128);
          default: return Color.FromRgb(128, 128, 128);
        }
      }
      
    }

    /// <summary>
    /// Builds one edge style per dependency kind from theme-dependent colours; GetEdgeStyle chooses
    /// among them, and the dummy edge converter uses FoldedEdgeStyle.
    /// </summary>
    protected override void InitializeEdgeStyle()
    {
      base.InitializeEdgeStyle();

      var color = IsDarkTheme?new SolidColorBrush(Color.FromRgb(147,147,147)):new SolidColorBrush(Color.FromRgb(76,76,76));
      
      var defaultEdgeStyle = new PolylineEdgeStyle(new Pen(color, 5))
      {
        TargetArrow =
          DefaultArrow.Create(ArrowType.DefaultLight, new Pen(color, 1),
            color, 2)
      };
      DefaultEdgeStyle = defaultEdgeStyle;

      color = IsDarkTheme?new SolidColorBrush(Color.FromRgb(0, 207, 207)): new SolidColorBrush(Color.FromRgb(0, 171, 171));
      
      var inheritanceEdgeStyle = new PolylineEdgeStyle(new Pen(color, 5));
      // WhiteSmoke fills the inheritance and implementation arrowheads in both themes, which draws
      // them as hollow triangles against the coloured outline.
      Brush hollowTriangleFill = Brushes.WhiteSmoke;
      var hollowTriangle = DefaultArrow.Create(ArrowType.DefaultLight, new Pen(color, 1), hollowTriangleFill, 0, 2);
      inheritanceEdgeStyle.TargetArrow = hollowTriangle;

      ImmediateInheritanceEdgeStyle = inheritanceEdgeStyle;

      var nonImmediateInheritanceEdgeStyle =
        new PolylineEdgeStyle(new Pen(color, 5) {DashStyle = DashStyles.Dash});

      // Both inheritance styles share the same arrow object; only the pen differs, with a dash for
      // non-immediate inheritance.
      nonImmediateInheritanceEdgeStyle.TargetArrow = hollowTriangle;
      NonImmediateInheritanceEdgeStyle = nonImmediateInheritanceEdgeStyle;

      // Implementation edges use the inheritance colour with a thinner pen of 3 and a plain
      // Default arrow in place of DefaultLight.
      var implementationEdgeStyle = new PolylineEdgeStyle(new Pen(color, 3)); 
      
      implementationEdgeStyle.TargetArrow = DefaultArrow.Create(ArrowType.Default, new Pen(color, 1), hollowTriangleFill, 0, 3);
      
      ImplementationEdgeStyle = implementationEdgeStyle;

      color = IsDarkTheme?new SolidColorBrush(Color.FromRgb(153,153,153)): new SolidColorBrush(Color.FromRgb(168,168,168));

      var foldedEdgeStyle = new PolylineEdgeStyle(new Pen(color, 4))
      {
        TargetArrow =
      DefaultArrow.Create(ArrowType.DefaultLight, new Pen(color, 1),
        color, 0, 2)
      };

      FoldedEdgeStyle = foldedEdgeStyle;

      color = IsDarkTheme? new SolidColorBrush(Colors.Violet):new SolidColorBrush(Colors.DarkOrchid);

      var returnTypeEdgeStyle = new PolylineEdgeStyle(new Pen(color, 4))
      {
        TargetArrow =
          DefaultArrow.Create(ArrowType.DefaultLight, new Pen(color, 1),
            color, 2)
      };

      ReturnTypeEdgeStyle = returnTypeEdgeStyle;

      color = IsDarkTheme? new SolidColorBrush(Color.FromRgb(227,154,0)): new SolidColorBrush(Color.FromRgb(166, 148, 33));

      var injectionTypeEdgeStyle = new PolylineEdgeStyle(new Pen(color, 4))
      {
        TargetArrow =
          DefaultArrow.Create(ArrowType.Transparent, new Pen(color, 1),
            color, 2, 2.5)
      };

      InjectionTypeEdgeStyle = injectionTypeEdgeStyle;

      color = IsDarkTheme?new SolidColorBrush(Color.FromRgb(43,227,43)): new SolidColorBrush(Color.FromRgb(0, 156, 0));

      var aggregationEdgeStyle = new PolylineEdgeStyle(new Pen(color, 4) {DashStyle = DashStyles.Dot})
      {
        TargetArrow =
          DefaultArrow.Create(ArrowType.DefaultLight, new Pen(color, 1),
            color, 2)
      };

      AggregationEdgeStyle = aggregationEdgeStyle;

      // Used both for the arrows that GetWeightStyle creates and for the pens that GetWeightedPen
      // caches.
      DefaultWeightedEdgeColor = IsDarkTheme? new SolidColorBrush(Color.FromRgb(36,151,255)): new SolidColorBrush(Color.FromRgb(0, 117, 222));

      var returnTypeLabelColor = IsDarkTheme?new SolidColorBrush(Color.FromRgb(250, 66, 255)):new SolidColorBrush(Color.FromRgb(199, 73, 204));
      
      ReturnTypeLabelStyle = new SimpleLabelStyle(new Typeface(new FontFamily("Arial"), FontStyles.Italic, FontWeights.Light, FontStretches.Normal), 15, returnTypeLabelColor);
    }

    /// <summary>
    /// Does nothing until a helper exists; the MoveToFolderHelper setter calls this again, so the
    /// handler is installed as soon as the helper is assigned.
    /// </summary>
    protected override void InitializeReparentingHandler()
    {
      if (myMoveToFolderHelper == null) return;

      var reparentHandler = new TypesDiagramReparentingHandler(myMoveToFolderHelper);

      myInputMode.ReparentNodeHandler = reparentHandler;

      // Reading ReparentingAllowed here is safe because the helper was checked above.
      myInputMode.IsReparentNodeHandlerEnabled = ReparentingAllowed;
    }

    protected override void FadeNode(INode node)
    {
      // Do nothing

      var nodePresentationTag = node.Tag as TypeElementNodePresetationTag;
    }

    /// <summary>
    /// Name of the context menu action group shown for this diagram.
    /// </summary>
    protected override string GetContextActionMenu()
    {
      return "TypeDependenciesGraphContextMenu";
    }

    /// <summary>
    /// Group nodes are skipped. For other nodes the tag is reset to Regular, only labels present in
    /// the view graph are restyled (collapsed-away labels cannot be styled there), and the node is
    /// resized from its template.
    /// </summary>
    protected override void RefreshNodeAndLabelsStyle(IDiagramGraphElement diagramGraphNode, INode targetNode)
    {
      if (diagramGraphNode is IDiagramGroupNode)
      {
        return;
      }
      var tag = targetNode.Tag as TypeElementNodePresetationTag;
      if (tag != null) tag.State = NodeState.Regular;
      foreach (var label in targetNode.Labels)
      {
        if (GraphControl.Graph.Contains(label))
        {
          var style = GetNodeLabelStyle(diagramGraphNode, label);
          GraphControl.Graph.SetStyle(label, style);
        }
      }

      SetNodeSize(diagramGraphNode, targetNode);
    }

    /// <summary>
    /// Measures the template's preferred size with a fresh render context and applies it to the
    /// full graph, keeping the node's X and Y, so the node grows or shrinks from its top-left
    /// corner; nodes without a type presentation tag keep their size.
    /// </summary>
    protected override void SetNodeSize(IDiagramGraphElement diagramGraphNode, INode targetNode)
    {
      if (targetNode.Tag is TypeElementNodePresetationTag)
      {
        var nodeControlStyle = RegularItemNodeStyle as NodeControlNodeStyle;
        // Throws if RegularItemNodeStyle has been replaced by a style that is not a
        // NodeControlNodeStyle.
        Assertion.AssertNotNull(nodeControlStyle, "nodeControlStyle != null");
        var size = nodeControlStyle.GetPreferredSize(targetNode, GraphControl.CreateRenderContext());
        FullGraph.SetBounds(targetNode,
          new RectD(targetNode.Layout.X, targetNode.Layout.Y, size.Width, size.Height));
      }
    }

    /// <summary>
    /// Highlighting only fires the hovered event; the node's style is not changed.
    /// </summary>
    protected override void HighlightNode(INode node)
    {
      var nodePresentationTag = node.Tag as TypeElementNodePresetationTag;
      myItemHoveredEvent.FireIncoming();
    }

    /// <summary>
    /// The checks are ordered: folded edges first, then dependency kind, then usage weight, with
    /// the base as the last fallback.
    /// </summary>
    protected override IEdgeStyle GetEdgeStyle(IDiagramGraphEdge edge, IEdge yEdge)
    {
      // The && binds tighter than ||, so a failing folding-view test can still be overridden by
      // IsDummyCustomCheck.
      if (myCurrentFoldingGraph.Graph.Contains(yEdge) && myCurrentFoldingGraph.IsDummy(yEdge) 
        || IsDummyCustomCheck(yEdge))
      {
        return FoldedEdgeStyle;
      }

      var typeDependencyEdge = edge as ITypesRelationEdge; 
      // Every edge that is not folded must carry an ITypesRelationEdge; any other edge fails this
      // assertion.
      Assertion.AssertNotNull(typeDependencyEdge, "typeDependencyEdge");

      if (typeDependencyEdge.Type == TypeElementDependencyType.Aggregation)
      {
        return AggregationEdgeStyle;
      }
      if (typeDependencyEdge.Type == TypeElementDependencyType.ReturnType)
      {
        return ReturnTypeEdgeStyle;
      }

      if (typeDependencyEdge.Type == TypeElementDependencyType.Injection)
      {
        return InjectionTypeEdgeStyle;
      }

      if (typeDependencyEdge.Type == TypeElementDependencyType.Inheritance)
      {
        // An inheritance edge whose target is an interface is drawn as implementation, before the
        // immediacy check runs.
        if (typeDependencyEdge.Target != null && typeDependencyEdge.Target.TypeElement is IInterface)
        {
          return ImplementationEdgeStyle;
        }
        
        var inheritanceDependency = typeDependencyEdge.Dependency as InheritanceTypeDependency;
        if (inheritanceDependency != null && !inheritanceDependency.IsImmediate)
        {
          return NonImmediateInheritanceEdgeStyle;
        }
        return ImmediateInheritanceEdgeStyle;
      }

      var inheritanceEdge = edge as TypesRelationEdge; 
      Assertion.AssertNotNull(inheritanceEdge, "inheritanceEdge");

      var dependency = inheritanceEdge.Dependency as UsagesDependency;
      if (dependency != null)
      {
        // Edge width grows with the number of usages through
        // TypeDependenciesUtil.GetWidthByWeight; a usage dependency with zero usages falls through
        // to the base style.
        var usagesCount = dependency.Usages.Count;
        if (usagesCount > 0)
        {
          var width = TypeDependenciesUtil.GetWidthByWeight(usagesCount);
          var edgeStyle = GetWeightStyle(width, DefaultWeightedEdgeColor);
          return edgeStyle;
        }
      }

      return base.GetEdgeStyle(edge, yEdge);
    }

    /// <summary>
    /// Returns true when both ends are nodes of the full graph but at least one of them has no
    /// nearest ancestor in the folding view, so the edge is styled as folded.
    /// </summary>
    private bool IsDummyCustomCheck(IEdge yEdge)
    {
      var sourceNode = yEdge.SourcePort.Owner as INode;
      var targetNode = yEdge.TargetPort.Owner as INode;
      if (sourceNode == null || targetNode == null)
      {
        return false;
      }

      if (!FullGraph.Contains(sourceNode) || !FullGraph.Contains(targetNode))
      {
        return false;
      }

      var actualSourceNode = myCurrentFoldingGraph.FindNearestAncestor(sourceNode);
      var actualTargetNode = myCurrentFoldingGraph.FindNearestAncestor(targetNode);
      if (actualSourceNode == null || actualTargetNode == null)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Full layout: the chosen core layouter runs group by group on a copy in the background, edges
    /// are then routed, and the result is morphed in over one second. Exceptions at each stage are
    /// logged and swallowed.
    /// </summary>
    protected override void LayoutAll()
    {
      Logger.CatchSilent(() =>
      {
        // Also skipped while LayoutingLocked is set; a skipped call does not fire
        // LayoutFinishedSignal.
        if (myIsLayouting || LayoutingLocked) return;

        myIsLayouting = true;

        var layoutGraph = new CopiedLayoutIGraph(GraphControl.Graph);
        // GetLayouter registers a directed-edge data provider on this copy, so it must be called
        // with the same graph that is laid out.
        var layouter = GetLayouter(layoutGraph);

        var groupBounds = new MyMinimumSizeGroupBoundsCalculator();
        // Sketch and port settings let the recursive layouter start from the current positions;
        // the custom bounds calculator sets how large each group becomes around its laid-out
        // children.
        var groupLayouter = new RecursiveGroupLayouter
        {
          CoreLayouter = layouter,
          ConsiderSketch = true,
          AutoAssignPortCandidates = true,
          ReplacePortConstraints = true,
          GroupBoundsCalculator = groupBounds
        };

        // The blur and progress panel go up before the task starts, and the canvas is disabled so
        // the user cannot edit the graph while the copy is being laid out. RemoveBusyOverlay in the
        // continuation undoes all three steps.
        ShowBusyOverlay();

        var taskHost = Shell.Instance.GetComponent<JetBrains.Application.Threading.IShellLocks>().Tasks;
        var layoutTask = taskHost.Create(Lifetime, () =>
        {
          Logger.CatchSilent(() =>
          {
            var router = PolylineEdgeRouter();
            // The router runs after the group layout so that edges are routed between the final
            // node positions.
            groupLayouter.DoLayout(layoutGraph);
            router.DoLayout(layoutGraph);
          });
        }, () => Lifetime.IsTerminated);

        layoutTask.ContinueWith(task1 =>
        {
          Logger.CatchSilent(() =>
          {
            // Layout exceptions are swallowed inside the task, so this continuation still runs and
            // lifts the overlay even when the layout failed.
            RemoveBusyOverlay();
            
            var animation1 = new LayoutMorpher(GraphControl.Graph, layoutGraph, TimeSpan.FromSeconds(1));
            var layoutBounds = LayoutTool.GetBoundingBox(layoutGraph, layoutGraph.GetNodeCursor(), layoutGraph.GetEdgeCursor());
            var layoutGraphBounds = layoutBounds.ToRectD();
            var animation2 =
              new ViewportAnimation(GraphControl, layoutGraphBounds, TimeSpan.FromSeconds(1)) {MaximumTargetZoom = 1, TargetViewMargins = GraphControl.ContentMargins};
            var gmorphLayoutAnimation = new ParallelAnimation();
            gmorphLayoutAnimation.AddChild(animation1);
            gmorphLayoutAnimation.AddChild(animation2);
            var animator = new Animator(GraphControl);
            animator.Animate(new EasedAnimation(gmorphLayoutAnimation), delegate { GraphControl.UpdateContentRect(); });
            myIsLayouting = false;
            // Fired once the morph has started, not after it ends; a call that returned early at
            // the guard never fires it.
            LayoutFinishedSignal.Fire();
          });
        }, taskHost.GuardedMainThreadScheduler);

        TaskEx.Start(layoutTask, taskHost);
      });
    }

    /// <summary>
    /// Undoes ShowBusyOverlay: clears the blur, re-enables the canvas and removes the progress
    /// panel.
    /// </summary>
    private void RemoveBusyOverlay()
    {
      myTypeDependenciesControl.Grid.BitmapEffect = null;
      myTypeDependenciesControl.Canvas.IsEnabled = true;
      myTypeDependenciesControl.Canvas.Children.Remove(myStackPanel);
    }

    private void ShowBusyOverlay()
    {
      myTypeDependenciesControl.Grid.BitmapEffect = new BlurBitmapEffect{KernelType = KernelType.Box};
      myTypeDependenciesControl.Canvas.AddChild(myStackPanel);
      myTypeDependenciesControl.Canvas.IsEnabled = false;
    }

    /// <summary>
    /// Synchronous partial layout for the nodes queued in myIncrementalNodes. Those nodes and every
    /// edge at them or their children are marked partial, and GraphControl.MorphLayout moves them
    /// in over 0.8 seconds.
    /// </summary>
    protected override void LayoutIncrementalInternal()
    {
      if (myIsLayouting) return;

      var partialNodeMapper =
        GraphControl.Graph.MapperRegistry.GetMapper<INode, bool>(PartialLayouter.PartialNodesDpKey);
      var partialEdgeMapper =
        GraphControl.Graph.MapperRegistry.GetMapper<IEdge, bool>(PartialLayouter.PartialEdgesDpKey);

      var edges = new JetHashSet<IEdge>();
      foreach (var node in myIncrementalNodes)
      {
        edges.AddRange(GraphControl.Graph.EdgesAt(node));
        var innerNodes = myCurrentFoldingGraph.Hierarchy.GetChildren(node);
        foreach (var cnode in innerNodes)
          edges.AddRange(GraphControl.Graph.EdgesAt(cnode));
      }

      // GetLayouter needs a CopiedLayoutIGraph to attach its directed-edge provider to; the
      // returned layouter becomes the core of the partial layouter.
      var layoutGraph = new CopiedLayoutIGraph(GraphControl.Graph);
      var layouter = GetLayouter(layoutGraph);

      // Flags left on other nodes by an earlier pass are not cleared here.
      foreach (INode node in myIncrementalNodes)
        partialNodeMapper[node] = true;
      foreach (var edge in edges)
        partialEdgeMapper[edge] = true;

      var partialLayouter = new PartialLayouter
      {
        OptimizeOrientation = true,
        ConsiderNodeAlignment = true,
        MinimalNodeDistance = 5,
        EdgeRouter = PolylineEdgeRouter(),
        LayoutOrientation = PartialLayoutOrientation.BottomToTop,
      };
      partialLayouter.CoreLayouter = layouter;


      myIsLayouting = true;

      // A snapshot is taken because the callback runs after myIncrementalNodes has been cleared
      // below and must still reset exactly these nodes.
      var incrementalNodes = myIncrementalNodes.ToList();
      GraphControl.MorphLayout(partialLayouter, TimeSpan.FromSeconds(0.8), (sender, args) =>
      {

        // Removes the incremental hints mapper once the morph is done, so the hints do not carry
        // over into the next layout.
        GraphControl.Graph.MapperRegistry.RemoveMapper(IncrementalHierarchicLayouter.IncrementalHintsDpKey);
        foreach (var node in incrementalNodes)
          partialNodeMapper[node] = false;
        foreach (var edge in edges)
          partialEdgeMapper[edge] = false;
        myIsLayouting = false;

        GraphControl.UpdateContentRect();
      });
      // Cleared right away, so nodes queued while the morph runs start a new batch.
      myIncrementalNodes.Clear();
    }

    /// <summary>
    /// After the base creates the edge, adds a label to the full graph: the member signature for a
    /// return-type dependency, or the source element's short name for an aggregation. Other
    /// dependencies get no label.
    /// </summary>
    protected override IEdge CreateEdge(IDiagramGraphEdge edge)
    {
      var edgeCreated = base.CreateEdge(edge);
      var inheritanceEdge = edge as TypesRelationEdge;
      // Every edge passed in must be a TypesRelationEdge; the assertion fails for any other kind,
      // even when the base returned null.
      Assertion.AssertNotNull(inheritanceEdge, "inheritanceEdge");
      
      if (edgeCreated != null)
      {
        var returnTypeDependency = inheritanceEdge.Dependency as ReturnTypeDependency;
        if (returnTypeDependency != null)
        {
          // Only the first type member names the edge; any further members that return the same
          // type are not shown.
          var typeMember = returnTypeDependency.TypeMembers.FirstOrDefault();
          if (typeMember != null)
          {
            var language = typeMember.GetPresentationLanguage();
            RichText dependencyDescription;

            if (typeMember.IsValid())
            {

              DeclaredElementPresenterMarking markup;
              // Formats the member with StyleMemberName: fully qualified name, parameter types
              // without names, qualified type and type parameters.
              dependencyDescription = DeclaredElementPresenter.Format(language, StyleMemberName, typeMember, out markup);
            } else
            {
              // An invalid member cannot be formatted, so the label shows this fixed text.
              dependencyDescription = "Invalid element";
            }



            // The explicit cast turns the RichText into a plain string; the diagram edge is stored
            // as the label's tag.
            FullGraph.AddLabel(edgeCreated, myEdgeLabelModelParameter, ReturnTypeLabelStyle, (string) dependencyDescription, edge);
          }
        }
        else
        {
          if (inheritanceEdge.Type == TypeElementDependencyType.Aggregation)
          {
            // Aggregation labels show the short name of the dependency's source declared element,
            // drawn in the green italic AggregationWeightStyle.
            var dependencyDescription = ((IDeclaredElement) inheritanceEdge.Dependency.SourceDeclaredElement).ShortName;
            FullGraph.AddLabel(edgeCreated, myEdgeLabelModelParameter, AggregationWeightStyle, dependencyDescription, edge);
          }
        }
      }
      return edgeCreated;
    }

    internal INodeStyle InterfaceItemNodeStyle { get; set; }

    internal INodeStyle HighligthInterfaceItemNodeStyle { get; set; }

    internal INodeStyle FadedInterfaceItemNodeStyle { get; set; }

    internal INodeStyle ComponentItemNodeStyle { get; set; }

    internal INodeStyle UtilItemNodeStyle { get; set; }

    internal INodeStyle AbstractItemNodeStyle { get; set; }

    internal INodeStyle LogicItemNodeStyle { get; set; }

    internal INodeStyle InstanceItemNodeStyle { get; set; }

    internal PolylineEdgeStyle ImplementationEdgeStyle { get; set; }

    /// <summary>
    /// Created on first read and reused afterwards; Initialize reads it to fill the busy overlay.
    /// </summary>
    public TextBlock LayoutInProgressTextBlock
    {
      get
      {
        return myLayoutInProgressTextBlock ?? (myLayoutInProgressTextBlock = new TextBlock
        {
          Text = "The Graph is Being Laid Out...",
          HorizontalAlignment = HorizontalAlignment.Center,
          VerticalAlignment = VerticalAlignment.Center,
          FontWeight = FontWeights.Bold
        });
      }
    }

    [CanBeNull]
    private ProgressRing myProgressRing;

    /// <summary>
    /// Does nothing while the control's graph is null; otherwise asks for a grouped relayout.
    /// </summary>
    internal void LayoutersSelectionChanged()
    {
      if (GraphControl.Graph != null)
      {
        myDoLayoutGroupingEvent.FireIncoming();
      }
    }

    /// <summary>
    /// Counts non-group nodes and inheritance edges. Component layout is chosen when there are no
    /// inheritance edges or the integer ratio is above 2. For example, 12 nodes and 4 edges give 3,
    /// so component layout; 10 nodes and 4 edges give 2, so hierarchic layout.
    /// </summary>
    internal void GuessSelectedLayouter()
    {
      var componentsCount = ViewModelGraph.Nodes.Count(node => !(node is IDiagramGroupNode));

      var insetanceCount = ViewModelGraph.Edges.SelectNotNull(edge =>
      {
        var inheritanceEdge = edge as TypesRelationEdge;
        return inheritanceEdge == null ? null : inheritanceEdge.Dependency;
      }).Count(dependency => dependency.Type == TypeElementDependencyType.Inheritance);

      // The zero test comes first, so the division never divides by zero.
      if (insetanceCount == 0 || componentsCount/insetanceCount > 2)
      {
        myTypeDependenciesControl.CurrentLayouting = Layouting.Component;
      }
      else
      {
        myTypeDependenciesControl.CurrentLayouting = Layouting.Hierarchic;
      }
    }

    /// <summary>
    /// Builds a new style on each call, but pens of equal width are shared through GetWeightedPen.
    /// </summary>
    internal IEdgeStyle GetWeightStyle(int width, Brush defaultWeightedEdgeColor)
    {
      var pen = GetWeightedPen(width);
      var edgeStyle = new PolylineEdgeStyle(pen);
      edgeStyle.TargetArrow = DefaultArrow.Create(ArrowType.DefaultLight, new Pen(defaultWeightedEdgeColor, 3),
        defaultWeightedEdgeColor, 1, 1);
      return edgeStyle;
    }

    private Pen GetWeightedPen(int width)
    {
      Pen pen;
      // Pens are cached by width alone and keep the brush they were built with, so a later change
      // to DefaultWeightedEdgeColor does not affect widths that are already cached.
      if (!myPenIntern.TryGetValue(width, out pen))
      {
        pen = new Pen(DefaultWeightedEdgeColor, width);
        myPenIntern.Add(width, pen);
      }
      return pen;
    }

    
    
    private Dictionary<int, Pen> myPenIntern = new Dictionary<int, Pen>();

    internal PolylineEdgeStyle AggregationEdgeStyle;
    private SandwichLabelModel GroupLabelModel;
    private ILabelStyle AggregationWeightStyle;
    internal SolidColorBrush DefaultWeightedEdgeColor;
    internal PolylineEdgeStyle FoldedEdgeStyle;
    protected PolylineEdgeStyle ImmediateInheritanceEdgeStyle;
    protected PolylineEdgeStyle NonImmediateInheritanceEdgeStyle;

    internal PolylineEdgeStyle InjectionTypeEdgeStyle;
    protected CustomMouseHoverInputMode MouseHoverInputMode;

    /// <summary>
    /// For a type element node, navigates to its declaration. For an assembly node, navigates to
    /// the assembly and stops. Otherwise it shows the node's project item in Solution Explorer, so
    /// a type node can both navigate and reveal its item.
    /// </summary>
    private void OnItemDoubleClicked(object sender, ItemEventArgs<IModelItem> e)
    {
      var node = e.Item as INode;
      if (node == null)
        return;
      Shell.Instance.Locks.ExecuteOrQueueReadLockEx(
        Lifetime, "show in solution explorer",
        () =>
        {
          // Sets a universal compilation context only if none is active, for the navigation and
          // project lookups below.
          using (CompilationContextCookie.GetExplicitUniversalContextIfNotSet())
          {
            var typeElementNode = node.Tag as ITypeElementNode;
            if (typeElementNode != null && typeElementNode.TypeElement != null)
            {
              typeElementNode.TypeElement.Navigate(true);
            }
            var assemblyNode = GetAssemblyFromNode(node);
            if (assemblyNode != null)
            {
              assemblyNode.Navigate(mySolution.GetComponent<IMainWindowPopupWindowContext>().Source, true);
              return;
            }

            var projectItem = TypeDependenciesUtil.GetProjectItemFromNode(node);
            if (projectItem == null) return;

            // Nothing happens when the solution has no Solution Explorer component or the project
            // item is no longer valid.
            var solutionExplorer = Solution.TryGetComponent<ISolutionExplorer>();
            if (solutionExplorer == null)
              return;

            if (!projectItem.IsValid())
              return;

            solutionExplorer.ShowInSolutionExplorer(projectItem, true);
          }
        });
    }

    private IAssembly GetAssemblyFromNode(INode node)
    {
      var assemblyGroupNode = node.Tag as AssemblyGroupNode;
      if (assemblyGroupNode != null)
      {
        return assemblyGroupNode.Assembly;
      }
      return null;
    }

    public bool LayoutingLocked { get; set; }

    /// <summary>
    /// Subscribers handle the drop themselves; the event is then always reported as handled with no
    /// drop effect.
    /// </summary>
    private void DropHandler(object sender, DragEventArgs dragEventArgs)
    {
      if (OnDrop != null)
        OnDrop(this, dragEventArgs);
      
      dragEventArgs.Effects = DragDropEffects.None;
      dragEventArgs.Handled = true;
    }

    private void SetupDefaultExpansion()
    {
      foreach (var gnode in myGroupNodes)
      {
        CollapaseNodeIfNeeded(gnode.Key, gnode.Value);
      }
    }

    /// <summary>
    /// Organic variant of LayoutAll: the same copy, background task and morph, but without the busy
    /// overlay, the LayoutingLocked check, exception catching or LayoutFinishedSignal.
    /// </summary>
    private void LayoutAllExp()
    {
      if (myIsLayouting)
        return;

      myIsLayouting = true;

      var layoutGraph = new CopiedLayoutIGraph(GraphControl.Graph);
      
      
      // Deterministic together with the fixed distances makes the same input produce the same
      // layout, and NodeSizeAware together with ConsiderNodeLabels keeps large nodes and labels
      // from overlapping.
      var layouter = new SmartOrganicLayouter
      {
        MinimalNodeDistance = 200,
        NodeEdgeOverlapAvoided = true,
        LayoutOrientation = yWorks.yFiles.Layout.LayoutOrientation.BottomToTop,
        ConsiderNodeLabels = true,
        NodeOverlapsAllowed = false,
        NodeSizeAware = true,
        PreferredEdgeLength = 200.0,
        CompactnessFactor = 0.6,
        Deterministic = true
      };
      var groupLayouter = new RecursiveGroupLayouter 
      {
        CoreLayouter = layouter,
        ConsiderSketch = true,
        AutoAssignPortCandidates = true,
        ReplacePortConstraints = true,
      };

      var taskHost = Shell.Instance.GetComponent<JetBrains.Application.Threading.IShellLocks>().Tasks;
      var layoutTask = taskHost.Create(Lifetime, () =>
      {
        var router = PolylineEdgeRouter();
        groupLayouter.DoLayout(layoutGraph);
        router.DoLayout(layoutGraph);
      }, () => Lifetime.IsTerminated);

      layoutTask.ContinueWith(task1 =>
      {
        var animation1 = new LayoutMorpher(GraphControl.Graph, layoutGraph, TimeSpan.FromSeconds(1));
        var layoutBounds = LayoutTool.GetBoundingBox(layoutGraph, layoutGraph.GetNodeCursor(), layoutGraph.GetEdgeCursor());
        var layoutGraphBounds = layoutBounds.ToRectD();
        var animation2 =
          new ViewportAnimation(GraphControl, layoutGraphBounds, TimeSpan.FromSeconds(1)) {MaximumTargetZoom = 1, TargetViewMargins = GraphControl.ContentMargins};
        var gmorphLayoutAnimation = new ParallelAnimation();
        gmorphLayoutAnimation.AddChild(animation1);
        gmorphLayoutAnimation.AddChild(animation2);
        var animator = new Animator(GraphControl);
        animator.Animate(new EasedAnimation(gmorphLayoutAnimation), delegate { GraphControl.UpdateContentRect(); });
        myIsLayouting = false;
      }, taskHost.GuardedMainThreadScheduler);

      TaskEx.Start(layoutTask, taskHost);
    }

    /// <summary>
    /// Any value other than Hierarchic gives the component layout. As a side effect the chosen
    /// builder registers its directed-edge provider on layoutGraph and stores it in myDataProvider.
    /// </summary>
    private ILayouter GetLayouter(CopiedLayoutIGraph layoutGraph)
    {
      if (myTypeDependenciesControl.CurrentLayouting == Layouting.Hierarchic)
      {
        return CreateInheritanceBasedLayouter(layoutGraph);
      }
      else
      {
        return CreateComponentBasedLayouter(layoutGraph);
      }
    }

    /// <summary>
    /// Orthogonal layout on a grid of 8 in which only edges into logic-owner type nodes are
    /// directed.
    /// </summary>
    private ILayouter CreateComponentBasedLayouter(CopiedLayoutIGraph layoutGraph)
    {
      var componentLayouter = new DirectedOrthogonalLayouter
      {LayoutOrientation = yWorks.yFiles.Layout.LayoutOrientation.BottomToTop, AlignDegreeOneNodes = true, Grid = 8};
      var nodeMaps = layoutGraph.RegisteredNodeMaps;
      myDataProvider = new ComponentsDirectedEdgeAdapter(nodeMaps);
      // The directed-edge key tells DirectedOrthogonalLayouter which edges must point in the
      // layout orientation.
      layoutGraph.AddDataProvider(DirectedOrthogonalLayouter.DirectedEdgeDpKey, myDataProvider);
      return componentLayouter;
    }

    /// <summary>
    /// The same orthogonal setup as the component layouter, except that only inheritance edges are
    /// directed.
    /// </summary>
    private DirectedOrthogonalLayouter CreateInheritanceBasedLayouter(CopiedLayoutIGraph layoutGraph)
    {
      var inheritanceLayouter = new DirectedOrthogonalLayouter { LayoutOrientation = yWorks.yFiles.Layout.LayoutOrientation.BottomToTop, AlignDegreeOneNodes = true, Grid = 8 };
      var nodeMaps = layoutGraph.RegisteredNodeMaps;
      myDataProvider = new InheritanceDirectedEdgeAdapter(nodeMaps);
      layoutGraph.AddDataProvider(DirectedOrthogonalLayouter.DirectedEdgeDpKey, myDataProvider);
      return inheritanceLayouter;
    }

    /// <summary>
    /// Marks as directed the layout edges that map back to an inheritance relation. The maps are
    /// searched in order for an entry that is an IEdge; when none is found, or the tag is not a
    /// relation edge, the edge counts as undirected.
    /// </summary>
    private class InheritanceDirectedEdgeAdapter : DataProviderAdapter
    {
      private readonly INodeMap[] myNodeMaps;

      public InheritanceDirectedEdgeAdapter(INodeMap[] nodeMaps)
      {
        myNodeMaps = nodeMaps;
      }

      public override bool GetBool(object o)
      {
        IEdge yEdge = null;
        foreach (var nodeMap in myNodeMaps)
        {
          yEdge = nodeMap.Get(o) as IEdge;
          if (yEdge != null) break;
        }

        if (yEdge == null) return false;
        var tag = yEdge.Tag as ITypesRelationEdge;

        if (tag == null) return false;

        if (tag.Type == TypeElementDependencyType.Inheritance) return true;
        return false;
      }
    }

    private Style myToggleButtonStyle;
    private Style myToggleButtonStyleAssembly;

    #region Layouting defines

    /// <summary>
    /// Resolved from the shell in the constructor.
    /// </summary>
    [NotNull] private readonly RequirementsManager myRequirementsManager;

    private TextBlock myLayoutInProgressTextBlock;

    private ILabelModelParameter myEdgeLabelModelParameter;

    /// <summary>
    /// Holds the directed-edge provider from the latest GetLayouter call, so it is replaced on
    /// every full or incremental layout.
    /// </summary>
    protected IDataProvider myDataProvider;

    #endregion

    private StackPanel myStackPanel;
    private Style myProgressRingStyle;
    /// <summary>
    /// Created in InitializeLayouters and fired by LayoutAll once its morph starts.
    /// </summary>
    public JetBrains.DataFlow.SimpleSignal LayoutFinishedSignal;

    #region Layouting

    #region Component based layouting

    /// <summary>
    /// Marks an edge as directed when its target node's presentation tag has the LogicOwner bit set
    /// in its node type flags; targets without such a tag count as undirected.
    /// </summary>
    private class ComponentsDirectedEdgeAdapter : DataProviderAdapter
    {
      private readonly INodeMap[] myNodeMaps;

      public ComponentsDirectedEdgeAdapter(INodeMap[] nodeMaps)
      {
        myNodeMaps = nodeMaps;
      }

      public override bool GetBool(object o)
      {
        IEdge yEdge = null;
        foreach (var nodeMap in myNodeMaps)
        {
          yEdge = nodeMap.Get(o) as IEdge;
          if (yEdge != null) break;
        }

        if (yEdge == null) return false;
        var tag = yEdge.TargetPort.Owner.Tag as TypeElementNodePresetationTag;
        if (tag == null) return false;
        // A bitwise test, so a node type combining LogicOwner with other flags still counts.
        if ((tag.Node.NodeType & TypeElementNodeType.LogicOwner) > 0) return true;

        return false;
      }
    }

    #endregion

    #endregion

    #region Debug

    /// <summary>
    /// Shared static presenter style that CreateEdge uses to format return-type labels.
    /// </summary>
    public static DeclaredElementPresenterStyle StyleMemberName = new DeclaredElementPresenterStyle
    {
        ShowName = NameStyle.FQN,

        // Show parameter types, but not names
        ShowParameterTypes = true,
        ShowParameterNames = false,

        ShowType = TypeStyle.Qualified,

        // Show type parameters
        ShowTypeParameters = TypeParameterStyle.Declaration,
    };

    /// <summary>
    /// Writes a header line and then the view model graph's own dump to the given writer.
    /// </summary>
    public void Dump(TextWriter writer)
    {
      writer.WriteLine("Dump View Model Graph:");
      ViewModelGraph.Dump(writer);
    }

    #endregion
  }
}
