/*
 * Presents a diagram view model (IDiagramGraph) in a yFiles GraphControl and keeps the two in
 * step. Each view-model element gets an item in a master graph. It is found through
 * myContentToYFilesMapper, and the item leads back to it through its Tag and myVisualMapper. The
 * control shows only a folding view of that master graph, so group nodes can collapse and expand.
 * Changes arrive as GraphDiff objects through UpdateYFilesGraph and QueueIncrementalLayout, while
 * layouts and hover highlighting run later through debounced grouping events. Virtual hooks let
 * subclasses change styles, labels, sizes, tooltips and menus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Components.Theming;
using JetBrains.Application.UI.Diagramming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.DataFlow;
using JetBrains.Diagramming.DiagramsAPI.Graph;
using JetBrains.Diagramming.Wrapper.UI;
using JetBrains.Threading;
using JetBrains.UI.ActionSystem.ActionBar;
using JetBrains.Util;
using yWorks.Canvas;
using yWorks.Canvas.Geometry.Structs;
using yWorks.Canvas.Drawing;
using yWorks.Canvas.Input;
using yWorks.Canvas.Model;
using yWorks.Canvas.IO;
using yWorks.yFiles.Layout;
using yWorks.yFiles.Layout.Hierarchic;
using yWorks.yFiles.Layout.Hierarchic.Incremental;
using yWorks.yFiles.Layout.Partial;
using yWorks.yFiles.Layout.Router;
using yWorks.yFiles.Layout.Router.Polyline;
using yWorks.yFiles.UI;
using yWorks.yFiles.UI.Drawing;
using yWorks.yFiles.UI.Input;
using yWorks.yFiles.UI.LabelModels;
using yWorks.yFiles.UI.Model;
using JetStyleNodeShape = yWorks.yFiles.UI.Drawing.ShapeNodeShape;
using JetStyleArrow = yWorks.yFiles.UI.Drawing.ArrowType;
using Brushes = System.Windows.Media.Brushes;
using Font = System.Drawing.Font;
using Color = System.Windows.Media.Color;
using Pen = System.Windows.Media.Pen;
using Point = System.Windows.Point;

namespace JetBrains.Diagramming.Wrapper
{
  public class YFilesGraphWrapperBase
  {
    /// <summary>
    /// Index into myLayouters of the layouter LayoutAll applies; InitializeLayouters adds exactly
    /// one layouter, at this position.
    /// </summary>
    private const int LayoutIndex = 0;
    /// <summary>
    /// Key under which InitGraphMappers registers myVisualMapper in the displayed graph's mapper
    /// registry, so code holding only the graph can map an item back to its view-model element.
    /// </summary>
    private const string VisualMapperTag = "VisualMapper";
    /// <summary>
    /// Debounced trigger for RefreshLayoutInternal. It is created by InitializeLayoutEvents during
    /// InitializeStyles, so it is null until styles are initialized and any RefreshLayout call
    /// before that throws.
    /// </summary>
    protected GroupingEvent myDoLayoutGroupingEvent;

    [NotNull] private IDiagramGraph myViewModelGraph;

    protected readonly List<ILayouter> myLayouters = new List<ILayouter>();
    protected readonly Lifetime Lifetime;
    /// <summary>
    /// Maps each view-model element to its item in myFullGraph, not in the displayed folding view;
    /// callers pass the result through myCurrentFoldingGraph.GetFoldedNode to reach what the
    /// control shows. Creating an item a second time for the same element overwrites the entry.
    /// </summary>
    [NotNull] protected readonly Dictionary<IDiagramGraphElement, IModelItem> myContentToYFilesMapper = new Dictionary<IDiagramGraphElement, IModelItem>();
    [NotNull] protected GraphEditorInputMode myInputMode = new GraphEditorInputMode();
    [NotNull] private GraphControlWindowBase myGraphControlWindowBase;
    /// <summary>
    /// Reverse of myContentToYFilesMapper, filled by CreateNodeOrGroup and CreateEdge and
    /// registered on the displayed graph by InitGraphMappers.
    /// </summary>
    [NotNull] protected Mapper<IModelItem, IDiagramGraphElement> myVisualMapper = new Mapper<IModelItem, IDiagramGraphElement>();

    /// <summary>
    /// Group elements whose master-graph node has been created; GroupGraph uses it both to avoid
    /// creating a group twice and to find groups that have vanished from the view model.
    /// </summary>
    protected readonly Dictionary<IDiagramGroupNode, INode> myGroupNodes = new Dictionary<IDiagramGroupNode, INode>();

    public ISignal<ICollection<IDiagramGraphElement>> ItemDeletedSignal;
    public ISignal<ReparentingDataClass> NodeReparented;
    /// <summary>
    /// Master graph holding every node and edge regardless of folding; Initialize turns undo on for
    /// it.
    /// </summary>
    private readonly IGraph myFullGraph;
    private IGroupedGraph myGroupedGraph;
    protected FoldingManager myFoldingManager;
    protected IUIApplication myEnvironment;
    /// <summary>
    /// Folding view over myFullGraph whose Graph is what GraphControl displays; a collapsed group
    /// appears here as a single folder node.
    /// </summary>
    protected IFoldingView myCurrentFoldingGraph;
    private bool myIsDarkTheme;
    /// <summary>
    /// Displayed nodes awaiting an incremental layout. A non-empty list makes RefreshLayoutInternal
    /// choose LayoutIncrementalInternal over LayoutAll, and the list is emptied after each run.
    /// </summary>
    protected List<INode> myIncrementalNodes = new List<INode>();
    /// <summary>
    /// Node or edge currently highlighted by hover; while it is non-null the parameterless
    /// RefreshStyles does nothing, so the highlight is not overwritten.
    /// </summary>
    private IModelItem myHoveredModelItem;
    protected GroupingEvent myItemHoveredEvent;
    private GroupingEvent myRedoEvent;
    private GroupingEvent myUndoEvent;
    protected string FamilyName;
    /// <summary>
    /// Set while a layout or layout animation runs; hover handling, LayoutEdgesAtNodes and
    /// LayoutIncrementalInternal return early while it is true.
    /// </summary>
    protected bool myIsLayouting;
    protected IActionBarManager myActionBarManager;
    /// <summary>
    /// Partial-layout flags registered by CreateMappers with default false. PartialLayouter
    /// rearranges only items flagged true, and LayoutEdgesAtNodes and LayoutNodes set flags around
    /// one run and reset them afterwards.
    /// </summary>
    protected IMapper<IEdge, bool> myPartialEdgeMapper;
    protected IMapper<INode, bool> myPartialNodeMapper;

    private readonly IShellLocks myLocks;
    private readonly IColorThemeManager myColorThemeManager;
    /// <summary>
    /// Separate selection kept in step with GraphControl.Selection by the ItemSelected and
    /// ItemDeselected handlers; the Selection property and the keyboard collapse, expand and delete
    /// actions read this copy.
    /// </summary>
    private readonly Selection mySelection = new SelectionAdapter();

    protected ILabelStyle ItemNodeLabelStyle { get; set; }
    protected ILabelStyle HighlightedNodeLabelStyle { get; set; }
    protected ILabelStyle HighlightedNewNodeLabelStyle { get; set; }
    protected ILabelStyle HighlightedRemovedNodeLabelStyle { get; set; }
    protected ILabelStyle FadedNodeLabelStyle { get; set; }
    protected ILabelStyle FadedNewNodeLabelStyle { get; set; }
    protected ILabelStyle FadedRemovedNodeLabelStyle { get; set; }
    protected ILabelStyle NewNodeLabelStyle { get; set; }
    protected ILabelStyle RemovedNodeLabelStyle { get; set; }
    protected ILabelStyle GroupNodeLabelStyle { get; set; }
    protected INodeStyle GroupNodeStyle { get; set; }
    protected INodeStyle SelectedNodeStyle { get; set; }
    protected INodeStyle HighlightedNodeStyle { get; set; }
    protected INodeStyle HighlightedNewNodeStyle { get; set; }
    protected INodeStyle HighlightedRemovedNodeStyle { get; set; }
    protected INodeStyle FadedNodeStyle { get; set; }
    protected INodeStyle FadedNewNodeStyle { get; set; }
    protected INodeStyle FadedRemovedNodeStyle { get; set; }
    protected INodeStyle RegularItemNodeStyle { get; set; }
    protected INodeStyle AssemblyNodeStyle { get; set; }
    protected INodeStyle NewNodesStyle { get; set; }
    protected IEdgeStyle NewEdgesStyle { get; set; }
    protected IEdgeStyle FadedEdgesStyle { get; set; }
    protected IEdgeStyle FadedPathStyle { get; set; }
    protected IEdgeStyle PathEdgesStyle { get; set; }
    protected IEdgeStyle UnusedFadedEdgeStyle { get; set; }
    protected INodeStyle RemovedNodesStyle { get; set; }
    protected IEdgeStyle RemovedEdgesStyle { get; set; }
    protected IEdgeStyle UnusedEdgeStyle { get; set; }
    protected IEdgeStyle OutputEdgeStyle { get; set; }
    protected IEdgeStyle FadedOutputEdgeStyle { get; set; }
    protected IEdgeStyle SelectedEdgeStyle { get; set; }
    protected IEdgeStyle DefaultEdgeStyle { get; set; }
    protected INodeStyle ProcessingProjectStyle { get; set; }
    protected ILabelStyle ReferencesWeightStyle { get; set; }

    /// <summary>
    /// Order matters here. InitializeControl is virtual and runs before any field below is
    /// assigned, so an override must not touch the graph, locks or theme manager. DisposeResources
    /// is tied to the end of the lifetime, and Initialize needs every field set, so it comes last.
    /// </summary>
    public YFilesGraphWrapperBase([NotNull] IDiagramGraph graph, Lifetime lifetime,
      IActionBarManager actionBarManager, IUIApplication uiApplication, IColorThemeManager colorThemeManager
    )
    {
      InitializeControl();
      myViewModelGraph = graph;
      Lifetime = lifetime;
      myLocks = uiApplication.ShellLocks;
      myActionBarManager = actionBarManager;
      myEnvironment = uiApplication;
      myColorThemeManager = colorThemeManager;
      myFullGraph = new DefaultGraph();
      lifetime.AddAction(DisposeResources);
      Initialize();
    }

    /// <summary>
    /// Runs when the lifetime ends. ClearGraph must come first, because it still calls
    /// myVisualMapper.Clear and assigns a fresh empty view model, both of which the following lines
    /// then drop.
    /// </summary>
    protected virtual void DisposeResources()
    {
      ClearGraph();
      myContentToYFilesMapper.Clear();
      myGroupedGraph = null;
      myViewModelGraph = null;
      myIncrementalNodes.Clear();
      myPartialEdgeMapper = null;
      myPartialNodeMapper = null;
      myVisualMapper = null;
      myHoveredModelItem = null;
      myGroupNodes.Clear();
    }

    protected virtual void InitializeControl()
    {
      myGraphControlWindowBase = new GraphControlWindowBase();
    }

    protected virtual GraphControlWindowBase CreateGraphWindow()
    {
      return new GraphControlWindowBase();
    }

    /// <summary>
    /// Groups bursts of FireIncoming calls, with a 0.3-second interval, into a single
    /// RefreshLayoutInternal call under the guarded reentrancy context.
    /// </summary>
    protected virtual void InitializeLayoutEvents(Lifetime lifetime)
    {
      myDoLayoutGroupingEvent = myLocks.GroupingEvents[Rgc.Guarded].CreateEvent(lifetime, "ArchitectureGraphRefresh",
        TimeSpan.FromSeconds(0.3), RefreshLayoutInternal
      );
    }

    /// <summary>
    /// Picks the layout kind at the moment the debounced event fires: pending incremental nodes get
    /// an incremental layout, otherwise the whole graph is laid out. The list is cleared either
    /// way, so nodes that LayoutIncrementalInternal skipped because a layout was running are not
    /// retried.
    /// </summary>
    protected void RefreshLayoutInternal()
    {
      if (myIncrementalNodes.Count > 0)
      {
        LayoutIncrementalInternal();
      }
      else
      {
        LayoutAll();
      }

      myIncrementalNodes.Clear();
    }

    /// <summary>
    /// Applies a view-model diff to the master graph; callers must hold the guarded reentrancy
    /// context and read access, which the asserts check. No layout is triggered here, so
    /// QueueIncrementalLayout or a RefreshLayout method must follow for new items to be placed.
    /// </summary>
    public virtual void UpdateYFilesGraph(GraphDiff graphDiff)
    {
      myLocks.ReentrancyGuard.AssertGuarded();
      myLocks.AssertReadAccessAllowed();

      // New elements are handled in list order, and CreateEdge needs both endpoint nodes already
      // mapped, so an edge that comes before one of its endpoint nodes in NewElements is not
      // created.
      foreach (var diagramNode in graphDiff.NewElements)
      {
        if (diagramNode is IDiagramGraphNode)
        {
          var sceneNode = CreateNodeOrGroup(diagramNode);
          InsertElement(diagramNode);
          // Passes null for non-group nodes; the base hook does nothing.
          CollapaseNodeIfNeeded(diagramNode as IDiagramGroupNode, sceneNode);
        }

        if (diagramNode is IDiagramGraphEdge edge)
        {
          CreateEdge(edge);
        }
      }

      foreach (var dataElement in graphDiff.ElementsToRemove)
      {
        // Unknown elements are ignored. The mapping is dropped even when the item has already left
        // myFullGraph, so no stale entry survives.
        if (!myContentToYFilesMapper.TryGetValue(dataElement, out var itemToRemove)) continue;
        myContentToYFilesMapper.Remove(dataElement);
        if (!myFullGraph.Contains(itemToRemove)) continue;

        // deselect the item
        if (GraphControl.Selection.IsSelected(itemToRemove))
        {
          GraphControl.Selection.SetSelected(itemToRemove, false);
        }

        if (itemToRemove is INode node)
        {
          myFullGraph.Remove(node);
        }

        if (itemToRemove is IEdge edge)
        {
          myFullGraph.Remove(edge);
        }
      }

      // Restyles everything displayed, except while a hover highlight is active, in which case
      // RefreshStyles returns at once.
      RefreshStyles();
      GraphControl.Invalidate();
    }

    /// <summary>
    /// Mirrors view-model nesting into the folding view. For a group, nested elements that already
    /// exist are moved under it, and then the element itself is moved under its immediate
    /// view-model parent. If the group has no INode in the folding view, the method returns before
    /// the parent step. Top-level elements and unmapped parents end the method silently.
    /// </summary>
    private void InsertElement(IDiagramGraphElement element)
    {
      if (element is IDiagramGroupNode groupNode)
      {
        myContentToYFilesMapper.TryGetValue(groupNode, out var sourceNode);
        if (!(myCurrentFoldingGraph.GetFoldedNode(sourceNode) is INode yGroupNode)) return;

        foreach (var nestedElement in groupNode.NestedElements)
        {
          if (myContentToYFilesMapper.TryGetValue(nestedElement, out var graphNode))
          {
            if (myCurrentFoldingGraph.GetFoldedNode(graphNode) is INode yGraphNode)
            {
              myCurrentFoldingGraph.FoldingGraph.SetParent(yGraphNode, yGroupNode);
            }
          }
        }
      }

      var parent = myViewModelGraph.GetImmediateParent(element);

      if (parent == null) return;
      if (!myContentToYFilesMapper.TryGetValue(parent, out var parentOfParent)) return;
      if (!(myCurrentFoldingGraph.GetFoldedNode(parentOfParent) is INode yParent)) return;
      if (myContentToYFilesMapper.TryGetValue(element, out var elementOfParent))
      {
        if (myCurrentFoldingGraph.GetFoldedNode(elementOfParent) is INode yElement)
        {
          myCurrentFoldingGraph.FoldingGraph.SetParent(yElement, yParent);
        }
      }
    }

    /// <summary>
    /// Restores the normal styles of displayed items; HighlightHovered uses it on the items next to
    /// the hovered one. Nodes go through RefreshNodeAndLabelsStyle with their Tag, which may be
    /// null. Edges without a Tag, and edges whose style hook returns null, keep their current
    /// style.
    /// </summary>
    private void RefreshStyles(IEnumerable<IModelItem> modelItems)
    {
      foreach (var modelItem in modelItems)
      {
        // item still exists
        if (!GraphControl.Graph.Contains(modelItem))
          continue;

        if (modelItem is INode yNode)
        {
          var node = yNode.Tag as IDiagramGraphElement;
          RefreshNodeAndLabelsStyle(node, yNode);
        }

        if (modelItem is IEdge yEdge && yEdge.Tag != null)
        {
          var edgeStyle = GetEdgeStyle(yEdge.Tag as IDiagramGraphEdge, yEdge);
          if (edgeStyle != null)
          {
            GraphControl.Graph.SetStyle(yEdge, edgeStyle);
          }
        }
      }
    }

    /// <summary>
    /// Restyles chosen view-model elements. Each element is looked up in the master graph and
    /// translated to its folding-view counterpart, which is styled only if it is currently
    /// displayed. Elements hidden inside a collapsed group, and elements never mapped, are skipped.
    /// </summary>
    public void RefreshStyles(IEnumerable<IDiagramGraphElement> dataElements)
    {
      foreach (var element in dataElements)
      {
        var yElement = myContentToYFilesMapper.TryGetValue(element);
        if (yElement != null)
        {
          var foldedNode = myCurrentFoldingGraph.GetFoldedNode(yElement);
          if (foldedNode is INode yNode && GraphControl.Graph.Contains(yNode))
          {
            RefreshNodeAndLabelsStyle(element, yNode);
          }

          if (foldedNode is IEdge yEdge && GraphControl.Graph.Contains(yEdge))
          {
            var edgeStyle = GetEdgeStyle(element as IDiagramGraphEdge, yEdge);
            if (edgeStyle != null)
            {
              GraphControl.Graph.SetStyle(yEdge, edgeStyle);
            }
          }
        }
      }
    }


    /// <summary>
    /// Restyles every displayed node and edge whose Tag carries a view-model element, unless a
    /// hover highlight is active. Group nodes reach RefreshNodeAndLabelsStyle but are left
    /// untouched there.
    /// </summary>
    public void RefreshStyles()
    {
      if (myHoveredModelItem != null)
      {
        // Do not refresh the styles if the user already hovered a node
        return;
      }

      foreach (INode node in GraphControl.Graph.Nodes)
      {
        var diagramGraphNode = node.Tag as IDiagramGraphElement;
        if (diagramGraphNode != null)
        {
          RefreshNodeAndLabelsStyle(diagramGraphNode, node);
        }
      }

      foreach (IEdge edge in GraphControl.Graph.Edges)
      {
        IDiagramGraphEdge diagramGraphEdge = edge.Tag as IDiagramGraphEdge;
        if (diagramGraphEdge != null)
        {
          IEdgeStyle presentedEdgeStyle = GetEdgeStyle(diagramGraphEdge, edge);
          if (presentedEdgeStyle != null)
          {
            GraphControl.Graph.SetStyle(edge, presentedEdgeStyle);
          }
        }
      }
    }

    /// <summary>
    /// The master graph, which includes items hidden by collapsed groups; GraphControl.Graph is the
    /// folding view shown to the user.
    /// </summary>
    public IGraph FullGraph => myFullGraph;

    public IDiagramGraph ViewModelGraph
    {
      get => myViewModelGraph;
      set => myViewModelGraph = value;
    }

    public bool IsDarkTheme => myIsDarkTheme;

    public virtual GraphControl GraphControl => myGraphControlWindowBase.GraphControl;

    public GroupingEvent RedoEvent => myRedoEvent;

    public GroupingEvent UndoEvent => myUndoEvent;

    /// <summary>
    /// The build order is fixed. The folding view must exist before CreateMappers and before
    /// BuildYFilesGraph, because AddLabel asks it about group nodes. Styles must exist before nodes
    /// and edges are created, since creation reads them and the master graph's default edge style.
    /// The folding manager converters take those styles, FoldGraph installs the view into the
    /// control, and InitGraphMappers then registers on that view.
    /// </summary>
    protected virtual void Initialize()
    {
      myLocks.AssertReadAccessAllowed();
      ((DefaultGraph) myFullGraph).Undoable = true;

      myFoldingManager = new FoldingManager(myFullGraph);
      myCurrentFoldingGraph = myFoldingManager.CreateFoldingView();

      CreateMappers();
      InitializeInputMode();
      InitializeStyles();
      // Create the full graph based on the ViewModel
      BuildYFilesGraph();
      GraphControl.AutoDrag = true;

      InitializeFoldingManager();
      FoldGraph();
      InitGraphMappers();
    }

    /// <summary>
    /// Groups the master graph, clears every partial-layout flag and subscribes to collapse and
    /// expand, and only then hands the folding view to the control. ClearGraph later empties the
    /// grouped graph kept in myGroupedGraph.
    /// </summary>
    protected virtual void FoldGraph()
    {
      myGroupedGraph = myFullGraph.GetGroupedGraph();
      myGroupedGraph.EnforceGrouping = false;

      GroupGraph();
      IgnoreItemsToLayout();

      myCurrentFoldingGraph.GroupCollapsed += OnGroupCollapsed;
      myCurrentFoldingGraph.GroupExpanded += OnGroupExpanded;

      // Use the current folding view as the model for this GraphControl
      GraphControl.Graph = myCurrentFoldingGraph.Graph;
    }

    /// <summary>
    /// Marks every currently displayed node and edge as fixed for PartialLayouter; items created
    /// later rely on the mappers' default of false.
    /// </summary>
    protected virtual void IgnoreItemsToLayout()
    {
      foreach (INode node in myCurrentFoldingGraph.Graph.Nodes)
      {
        myPartialNodeMapper[node] = false;
      }

      foreach (IEdge edge in myCurrentFoldingGraph.Graph.Edges)
      {
        myPartialEdgeMapper[edge] = false;
      }
    }

    /// <summary>
    /// Reuses partial-layout mappers already registered on the folding view's graph under the
    /// PartialLayouter keys, or registers new ones with default false. LayoutEdgesAtNodes and
    /// LayoutNodes fetch the mappers by these keys, so they depend on this having run.
    /// </summary>
    protected virtual void CreateMappers()
    {
      // Partial layout mapper for nodes
      myPartialNodeMapper = myCurrentFoldingGraph.Graph.MapperRegistry.GetMapper<INode, bool>(PartialLayouter.PartialNodesDpKey);
      if (myPartialNodeMapper == null)
      {
        // If there isn't any node mapper, create it
        myPartialNodeMapper = new Mapper<INode, bool>{DefaultValue = false};
        myCurrentFoldingGraph.Graph.MapperRegistry.AddMapper(PartialLayouter.PartialNodesDpKey, myPartialNodeMapper);
      }

      // Partial layout mapper for edges
      myPartialEdgeMapper = myCurrentFoldingGraph.Graph.MapperRegistry.GetMapper<IEdge, bool>(PartialLayouter.PartialEdgesDpKey);
      if (myPartialEdgeMapper == null)
      {
        // If there isn't any edge mapper, create it
        myPartialEdgeMapper = new Mapper<IEdge, bool>{DefaultValue = false};
        myCurrentFoldingGraph.Graph.MapperRegistry.AddMapper(PartialLayouter.PartialEdgesDpKey, myPartialEdgeMapper);
      }
    }

    /// <summary>
    /// Works in three passes. It creates master nodes for view-model groups not yet known. It puts
    /// each group's mapped nested nodes under it and gives the group's displayed counterpart the
    /// collapsed size. It then deletes groups no longer in the view model, gathering them into a
    /// separate list first so myGroupNodes is not changed while it is enumerated.
    /// </summary>
    private void GroupGraph()
    {
      foreach (var groupNode in myViewModelGraph.GroupNodes)
      {
        if (!myGroupNodes.ContainsKey(groupNode))
          CreateNodeOrGroup(groupNode);
      }

      // Group the elements
      foreach (var groupNode in myViewModelGraph.GroupNodes)
      {
        myContentToYFilesMapper.TryGetValue(groupNode, out var containerNode);
        if (containerNode is INode yGroupNode)
        {
          var graphNodes = new List<INode>();
          foreach (var nestedElement in groupNode.NestedElements)
          {
            // Nested edges and unmapped elements are skipped; only nodes can be grouped.
            if (myContentToYFilesMapper.TryGetValue(nestedElement, out var node))
            {
              if (node is INode yNode)
                graphNodes.Add(yNode);
            }
          }

          myGroupedGraph.GroupNodes(yGroupNode, graphNodes);
          var representative = myCurrentFoldingGraph.GetFoldedNode(yGroupNode);
          if (representative != null)
          {
            var size = CalculateCollapsedGroupNodeSize(representative, groupNode);
            myCurrentFoldingGraph.Graph.SetBounds(representative, size);
          }
        }
      }

      var groupNodes = new List<IDiagramGroupNode>();
      foreach (IDiagramGroupNode diagramGroupNode in myGroupNodes.Keys)
      {
        if (!myViewModelGraph.GroupNodes.Contains(diagramGroupNode))
        {
          groupNodes.Add(diagramGroupNode);
        }
      }

      foreach (IDiagramGroupNode diagramGroupNode in groupNodes)
      {
        var value = myGroupNodes.TryGetValue(diagramGroupNode);
        if (value != null)
        {
          FullGraph.Remove(value);
        }

        myGroupNodes.Remove(diagramGroupNode);
      }
    }

    /// <summary>
    /// Width is the widest label plus 200, or twice the node's width when it has no label, with a
    /// minimum of 400; height is the width divided by 2.5. A label 350 wide gives 550 by 220. An
    /// unlabeled node 150 wide gives 300, which is raised to 400, giving 400 by 160. The position
    /// is kept.
    /// </summary>
    protected virtual RectD CalculateCollapsedGroupNodeSize(INode representative, IDiagramGroupNode initialGroupNode)
    {
      double width = 0;
      if (representative.Labels.IsEmpty())
      {
        width = representative.Layout.Width * 2;
      }
      else
      {
        width = representative.Labels.Max(label => label.Layout.Width) + 200;
      }

      var max = Math.Max(400, width);
      var height = max / 2.5;
      return new RectD(representative.Layout.X, representative.Layout.Y, max, height);
    }

    /// <summary>
    /// Expanding changes which nodes are shown, so a full debounced layout is queued.
    /// </summary>
    private void OnGroupExpanded(object source, YItemEventArgs<INode> evt)
    {
      RefreshLayoutAll();
    }

    /// <summary>
    /// The item is the folder node that now represents the group. Its label is added again, on the
    /// displayed graph, because AddLabel sees a non-group node there. The node then gets the
    /// collapsed size and a full layout is queued. A folder node without a group Tag gets none of
    /// this, not even the layout.
    /// </summary>
    private void OnGroupCollapsed(object source, YItemEventArgs<INode> evt)
    {
      var node = evt.Item;
      var tag = node.Tag as IDiagramGroupNode;
      if (tag == null)
        return;
      AddLabel(tag, node);

      var size = CalculateCollapsedGroupNodeSize(node, tag);
      GraphControl.Graph.SetBounds(node, size);

      RefreshLayoutAll();
    }

    /// <summary>
    /// Collapsed groups use GroupNodeStyle as their template, with a minimum size of 300 by 150 and
    /// automatic group bound adjustment off. This class never assigns GroupNodeStyle itself;
    /// whatever a subclass has set during InitializeStyles is used.
    /// </summary>
    private void InitializeFoldingManager()
    {
      myFoldingManager.FolderNodeConverter = new DefaultFolderNodeConverter
      {
        GroupNodeTemplate = GroupNodeStyle,
        AutoAdjustGroupBounds = false,
        MinimumGroupSize = new SizeD(300, 150)
      };

      // Create an edge converter for dummy edges
      var edgeConverter = InitializeDummyEdgeConverter();
      myFoldingManager.DummyEdgeConverter = edgeConverter;
    }

    /// <summary>
    /// Edges that the folding view creates for connections to collapsed groups are drawn with
    /// DefaultEdgeStyle, so this must run after InitializeEdgeStyle.
    /// </summary>
    protected virtual IDummyEdgeConverter InitializeDummyEdgeConverter()
    {
      var edgeConverter = new DefaultDummyEdgeConverter();
      edgeConverter.DummyEdgeStyle = DefaultEdgeStyle;
      return edgeConverter;
    }

    /// <summary>
    /// Reads the theme once. Every style below depends on it, so a theme change needs
    /// ReInitColorsAndStyles. The light theme keeps the control's own background. Besides the
    /// styles, this creates the layout grouping event and the layouters. Call order matters:
    /// InitializeFonts must set FamilyName before the label and diff styles build their typefaces.
    /// </summary>
    public virtual void InitializeStyles()
    {
      myIsDarkTheme = myColorThemeManager.IsDarkTheme(Lifetime).Value;
      if (IsDarkTheme)
      {
        GraphControl.Background = new SolidColorBrush(Color.FromRgb(38,38,38));
      }

      InitializeLayoutEvents(Lifetime);
      InitializeItemNodesStyle();
      InitializeGroupNodesStyle();
      InitializeFonts();
      InitializeLabelsStyle();
      InitializeEdgeStyle();
      InitializeDiffStyles();
      InitializeLayouters();
      // snap pixel for better appearance in non hieghth resolutions
      GraphControl.SnapsToDevicePixels = true;
    }

    /// <summary>
    /// FamilyName feeds every label typeface; each SimpleLabelStyle builds a System.Drawing.Font
    /// only to read back its family name.
    /// </summary>
    protected virtual void InitializeFonts()
    {
      FamilyName = "Segoe UI";
    }


    /// <summary>
    /// Tooltip hook, subscribed in InitializeInputMode; the base sets no tooltip content.
    /// </summary>
    protected virtual void QueryItemToolTip(object sender, QueryItemToolTipEventArgs<IModelItem> eventArgs)
    {
    }


    /// <summary>
    /// Builds a hidden grid of 200 by 200 cells and snaps within 30 units to the grid, to segments
    /// and to siblings. It repaints on zoom and viewport changes so the grid follows. The snap
    /// context goes to a new GraphEditorInputMode added to the input mode context, not to
    /// myInputMode.
    /// </summary>
    protected virtual void InitializeSnapping()
    {
      var graphSnapContext = new GraphSnapContext();
      graphSnapContext.SnapNodesToSiblings = false;
      graphSnapContext.SnapNodesToSegments = true;
      graphSnapContext.UsedSnapTypes = InputModeSnapTypes.SNAP_TYPE_GRID | InputModeSnapTypes.SNAP_TYPE_SEGMENTS | InputModeSnapTypes.SNAP_TYPE_SIBLINGS;
      graphSnapContext.SnapDistance = 30;

      var gridInfo = new GridInfo {CellSizeX = 200, CellSizeY = 200};
      var gridVisualCreator = new GridVisualCreator(gridInfo) {Visible = false};
      // The grid visualization
      GraphControl.Add(gridVisualCreator,
        CanvasControlOrder.CanvasContext,
        GraphControl.Overlay
      );
      // Invalidate so that the grid is really drawn
      GraphControl.Invalidate();

      // the grid should also update if the zoom level changes
      GraphControl.ZoomChanged += delegate(object sender, DependencyPropertyChangedEventArgs e)
      {
        GraphControl.Invalidate();
      };

      // the grid should also be redrawn if the user drags the grid:
      GraphControl.ViewportChanged += delegate(object sender, PropertyChangedEventArgs e)
      {
        GraphControl.Invalidate();
      };

      graphSnapContext.NodeGridConstraintProvider = new GridConstraintProvider<INode>(gridInfo);
      graphSnapContext.BendGridConstraintProvider = new GridConstraintProvider<IBend>(gridInfo);

      var editorInputMode = new GraphEditorInputMode();
      editorInputMode.SnapContext = graphSnapContext;
      GraphControl.InputModeContext.Add(editorInputMode);
    }

    protected virtual void InitializeGroupNodesStyle()
    {
    }

    /// <summary>
    /// Resizes the label's owning node to the label's size plus 100 in each direction, keeping the
    /// node's corner; a 200 by 40 label gives a 300 by 140 node. Labels not owned by a node, and
    /// events not raised by a graph, are ignored.
    /// </summary>
    protected virtual void GraphLabelChanged(object source, YItemEventArgs<ILabel> evt)
    {
      var node = evt.Item.Owner as INode;
      var graph = source as IGraph;
      ILabel label = evt.Item;
      if (node == null || graph == null)
      {
        return;
      }

      graph.SetBounds(node, new RectD(node.Layout.X, node.Layout.Y, label.Layout.Width + 100, label.Layout.Height + 100));
    }

    /// <summary>
    /// Styles for diff views: new and removed nodes, edges and labels, plus faded variants that
    /// keep the border but use a transparent fill. Each brush has a light-theme value and a
    /// dark-theme value. New edges are dotted with a triangle arrow, and removed edges are solid.
    /// </summary>
    protected virtual void InitializeDiffStyles()
    {
      var diffNodesLineColor = !myIsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(0x85, 0xA3, 0x85))
        : new SolidColorBrush(Color.FromRgb(0x5D, 0x84, 0x5D));

      var diffNodesColor = !myIsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(0xAE, 0xC1, 0xAE))
        : new SolidColorBrush(Color.FromRgb(0x35, 0x65, 0x35));

      NewNodesStyle = new ShapeNodeStyle(JetStyleNodeShape.ROUND_RECTANGLE, new Pen(diffNodesLineColor, 5), diffNodesColor);

      var fadedDiffNodesLineColor =  !myIsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(0x8F, 0xAA, 0x8F))
        : new SolidColorBrush(Color.FromRgb(0x49, 0x75, 0x49));

      var fadedTransparentColor = new SolidColorBrush(Colors.Transparent);
      FadedNewNodeStyle = new ShapeNodeStyle(JetStyleNodeShape.ROUND_RECTANGLE, new Pen(fadedDiffNodesLineColor, 5), fadedTransparentColor);

      var fadedRemovedNodeLineColor = !myIsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(0xC6, 0xA1, 0xA1))
        : new SolidColorBrush(Color.FromRgb(0xA3, 0x65, 0x65));

      var fadedRemovedNodeTransparentColor = new SolidColorBrush(Colors.Transparent);
      FadedRemovedNodeStyle = new ShapeNodeStyle(JetStyleNodeShape.ROUND_RECTANGLE, new Pen(fadedRemovedNodeLineColor, 5), fadedRemovedNodeTransparentColor);

      var diffEdgesColor = !myIsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(0x53, 0x7C, 0x53))
        : new SolidColorBrush(Color.FromRgb(0x71, 0x93, 0x71));

      var polylineEdgeStyle = new PolylineEdgeStyle(new Pen(diffEdgesColor, 3) { DashStyle = DashStyles.Dot});
      polylineEdgeStyle.TargetArrow =
        DefaultArrow.Create(JetStyleArrow.TRIANGLE, new Pen(diffEdgesColor, 2), diffEdgesColor, 2);

      NewEdgesStyle = polylineEdgeStyle;

      var removedNodesLineColor = !myIsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(0xB7, 0x87, 0x87))
        : new SolidColorBrush(Color.FromRgb(0xAD, 0x76, 0x76));

      var removedNodesColor = !myIsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(0xD6, 0xBA, 0xBA))
        : new SolidColorBrush(Color.FromRgb(0x98, 0x54, 0x54));

      RemovedNodesStyle = new ShapeNodeStyle(JetStyleNodeShape.ROUND_RECTANGLE, new Pen(removedNodesLineColor, 5), removedNodesColor);

      var removedEdgesLineColor = !myIsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(0x98, 0x54, 0x54))
        : new SolidColorBrush(Color.FromRgb(0xB7, 0x87, 0x87));

      var removedEdgePolylineStyle = new PolylineEdgeStyle(new Pen(removedEdgesLineColor, 4));

      removedEdgePolylineStyle.TargetArrow =
        DefaultArrow.Create(JetStyleArrow.TRIANGLE, new Pen(removedEdgesLineColor, 2), removedEdgesLineColor, 2);

      RemovedEdgesStyle = removedEdgePolylineStyle;

      var newNodesLabelColor = !myIsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(0x35, 0x65, 0x35))
        : new SolidColorBrush(Color.FromRgb(0xAE, 0xC1, 0xAE));

      NewNodeLabelStyle = new SimpleLabelStyle(new System.Windows.Media.Typeface(new Font(FamilyName, 30, System.Drawing.FontStyle.Bold).Name), 30, newNodesLabelColor);

      var removedNodesLabelColor = !myIsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(0x98, 0x54, 0x54))
        : new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF));

      RemovedNodeLabelStyle = new SimpleLabelStyle(new System.Windows.Media.Typeface(new Font(FamilyName, 30, System.Drawing.FontStyle.Bold).Name), 30, removedNodesLabelColor);
    }

    /// <summary>
    /// Item labels are bold 30-point text in a theme colour, group labels are 40-point DimGray in
    /// both themes, and the highlighted and faded variants are regular 30-point text.
    /// </summary>
    protected virtual void InitializeLabelsStyle()
    {
      var nodesLabelColor = IsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(0xB2, 0xB2, 0xB2))
        : new SolidColorBrush(Color.FromRgb(0x00, 0x00, 0x00));

      ItemNodeLabelStyle = new SimpleLabelStyle(new System.Windows.Media.Typeface(new Font(FamilyName, 30, System.Drawing.FontStyle.Bold).Name), 30,
        nodesLabelColor
      );

      GroupNodeLabelStyle = new SimpleLabelStyle(
        new System.Windows.Media.Typeface(new Font(FamilyName, 40).Name),40, Brushes.DimGray
      );

      var highlightedLabelColor = !myIsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF))
        : new SolidColorBrush(Color.FromRgb(0x00, 0x00, 0x00));

      HighlightedNodeLabelStyle = new SimpleLabelStyle(
        new System.Windows.Media.Typeface(new Font(FamilyName, 30).Name), 30, highlightedLabelColor
      );

      var highlightedNewLabelColor = !myIsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF))
        : new SolidColorBrush(Color.FromRgb(0x00, 0x00, 0x00));

      HighlightedNewNodeLabelStyle = new SimpleLabelStyle(
        new System.Windows.Media.Typeface(new Font(FamilyName, 30).Name), 30, highlightedNewLabelColor
      );

      var highlightedRemovedLabelColor = !myIsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF))
        : new SolidColorBrush(Color.FromRgb(0x00, 0x00, 0x00));

      HighlightedRemovedNodeLabelStyle = new SimpleLabelStyle(
        new System.Windows.Media.Typeface(new Font(FamilyName, 30).Name), 30, highlightedRemovedLabelColor
      );

      var fadedNodesLabelColor = !myIsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(0x4C, 0x4C, 0x4C))
        : new SolidColorBrush(Color.FromRgb(0x7F, 0x7F, 0x7F));

      FadedNodeLabelStyle = new SimpleLabelStyle(
        new System.Windows.Media.Typeface(new Font(FamilyName, 30).Name), 30, fadedNodesLabelColor
      );

      var fadedNewNodesLabelColor = !myIsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(0x71, 0x93, 0x71))
        : new SolidColorBrush(Color.FromRgb(0x5D, 0x84, 0x5D));

      FadedNewNodeLabelStyle = new SimpleLabelStyle(
        new System.Windows.Media.Typeface(new Font(FamilyName, 30).Name), 30, fadedNewNodesLabelColor
      );

      var fadedRemovedNodesLabelColor = !myIsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(0xB7, 0x87, 0x87))
        : new SolidColorBrush(Color.FromRgb(0xAD, 0x76, 0x76));

      FadedRemovedNodeLabelStyle = new SimpleLabelStyle(
        new System.Windows.Media.Typeface(new Font(FamilyName, 30).Name), 30, fadedRemovedNodesLabelColor
      );
    }

    /// <summary>
    /// DefaultEdgeStyle also becomes the master graph's default, which the base GetEdgeStyle
    /// returns, so it serves both as the creation style and as the fallback. The path styles use
    /// fixed colours in either theme, and SelectedEdgeStyle uses the library's stock triangle
    /// arrow.
    /// </summary>
    protected virtual void InitializeEdgeStyle()
    {
      var edgeColor = !IsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(0x4C, 0x4C, 0x4C))
        : new SolidColorBrush(Color.FromRgb(0x93, 0x93, 0x93));

      var faded = !IsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(147, 147, 147))
        : new SolidColorBrush(Color.FromRgb(94, 94, 94));

      var defaultEdgeStyle = new PolylineEdgeStyle(new Pen(edgeColor, 5));
      defaultEdgeStyle.TargetArrow =
        DefaultArrow.Create(JetStyleArrow.TRIANGLE, new Pen(edgeColor, 1), edgeColor, 0, 2);
      DefaultEdgeStyle = defaultEdgeStyle;

      myFullGraph.EdgeDefaults.Style = defaultEdgeStyle;

      var fadedEdgeStyle = new PolylineEdgeStyle(new Pen(faded, 3));
      fadedEdgeStyle.TargetArrow =
        DefaultArrow.Create(JetStyleArrow.TRIANGLE, new Pen(faded, 1), faded, 0, 2);

      FadedEdgesStyle = fadedEdgeStyle;

      var unusedEdgeStyle = new PolylineEdgeStyle(new Pen(edgeColor, 3) { DashStyle = DashStyles.Dot});

      unusedEdgeStyle.TargetArrow =
        DefaultArrow.Create(JetStyleArrow.TRIANGLE, new Pen(edgeColor, 1), Brushes.Transparent, 2);

      UnusedEdgeStyle = unusedEdgeStyle;

      var outputEdgeStyle = new PolylineEdgeStyle(new Pen(edgeColor, 3));

      outputEdgeStyle.TargetArrow =
        DefaultArrow.Create(JetStyleArrow.SHORT, new Pen(edgeColor, 1), edgeColor, 0, 2);

      OutputEdgeStyle = outputEdgeStyle;

      var fadedOutputEdgeStyle = new PolylineEdgeStyle(new Pen(faded, 3));

      fadedOutputEdgeStyle.TargetArrow =
        DefaultArrow.Create(JetStyleArrow.SHORT, new Pen(faded, 1), faded, 0, 2);

      FadedOutputEdgeStyle = fadedOutputEdgeStyle;

      var pathEdgesColor = Brushes.Green;

      var pathEdgeStyle = new PolylineEdgeStyle(new Pen(pathEdgesColor, 3) { DashStyle = DashStyles.Dot});
      pathEdgeStyle.TargetArrow =
        DefaultArrow.Create(JetStyleArrow.TRIANGLE, new Pen(pathEdgesColor, 2), pathEdgesColor, 2);

      PathEdgesStyle = pathEdgeStyle;

      // The same local is reused for the faded path colour.
      pathEdgesColor = Brushes.DarkSeaGreen;

      var fadedPathEdgeStyle = new PolylineEdgeStyle(new Pen(pathEdgesColor, 3) { DashStyle = DashStyles.Dot});
      fadedPathEdgeStyle.TargetArrow =
        DefaultArrow.Create(JetStyleArrow.TRIANGLE, new Pen(pathEdgesColor, 2), pathEdgesColor, 2);

      FadedPathStyle = fadedPathEdgeStyle;

      var unusedFadedEdgeStyle = new PolylineEdgeStyle(new Pen(faded, 3) { DashStyle = DashStyles.Dot});
      unusedFadedEdgeStyle.TargetArrow =
        DefaultArrow.Create(JetStyleArrow.TRIANGLE, new Pen(faded, 1), Brushes.Transparent, 2);

      UnusedFadedEdgeStyle = unusedFadedEdgeStyle;

      var selectedEdgeStyle = new PolylineEdgeStyle(new Pen(Brushes.CornflowerBlue, 5));
      selectedEdgeStyle.TargetArrow = DefaultArrow.Triangle;
      SelectedEdgeStyle = selectedEdgeStyle;
    }

    /// <summary>
    /// RegularItemNodeStyle is what the base GetNodeStyle returns for every node. In the
    /// highlighted style the two brushes hold the same colour in each theme, so outline and fill
    /// match. The faded style keeps the regular border with a transparent fill.
    /// </summary>
    protected virtual void InitializeItemNodesStyle()
    {
      var defaultNodeBorderColor = !IsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(0x8E, 0xA1, 0xA8))
        : new SolidColorBrush(Color.FromRgb(0x60, 0x6E, 0x73));

      var defaultNodeBackgroundColor = !IsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(0xAF, 0xBD, 0xC1))
        : new SolidColorBrush(Color.FromRgb(0x3E, 0x4F, 0x55));

      RegularItemNodeStyle = new ShapeNodeStyle(JetStyleNodeShape.ROUND_RECTANGLE, new Pen(defaultNodeBorderColor, 5), defaultNodeBackgroundColor);


      var highlightedNodeBorderColor = !IsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(0x7A, 0x91, 0x98))
        : new SolidColorBrush(Color.FromRgb(0x76, 0x83, 0x87));

      var highlightedNodeBackgroundColor = !IsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(0x7A, 0x91, 0x98))
        : new SolidColorBrush(Color.FromRgb(0x76, 0x83, 0x87));

      HighlightedNodeStyle = new ShapeNodeStyle(JetStyleNodeShape.ROUND_RECTANGLE, new Pen(highlightedNodeBackgroundColor, 5), highlightedNodeBorderColor);


      var fadedTransparentColor = new SolidColorBrush(Colors.Transparent);
      var fadedDefaultNodeBorderColor = !IsDarkTheme
        ? new SolidColorBrush(Color.FromRgb(0x8E, 0xA1, 0xA8))
        : new SolidColorBrush(Color.FromRgb(0x60, 0x6E, 0x73));

      FadedNodeStyle = new ShapeNodeStyle(JetStyleNodeShape.ROUND_RECTANGLE, new Pen(fadedDefaultNodeBorderColor, 5), fadedTransparentColor);
    }

    /// <summary>
    /// Wires all interaction. The hover event calls HighlightHovered 100 ms after hover activity.
    /// The undo and redo events have no handler here and are only fired through RedoEvent and
    /// UndoEvent. Both signals are created here, so they are null before this runs.
    /// </summary>
    protected internal virtual void InitializeInputMode()
    {
      myItemHoveredEvent = myLocks.GroupingEvents[Rgc.Guarded].CreateEvent(Lifetime, "ArchitectureGraphHighlightHovered",
        TimeSpan.FromMilliseconds(100), HighlightHovered
      );

      myRedoEvent = myLocks.GroupingEvents[Rgc.Guarded].CreateEvent(Lifetime, "ArchitectureGraphRedoEvent",
        TimeSpan.FromMilliseconds(400), null
      );

      myUndoEvent = myLocks.GroupingEvents[Rgc.Guarded].CreateEvent(Lifetime, "ArchitectureGraphUndoEvent",
        TimeSpan.FromMilliseconds(400), null
      );
      ItemDeletedSignal = new Signal<ICollection<IDiagramGraphElement>>("graph item deleted signal");
      NodeReparented = new Signal<ReparentingDataClass>("graph reparenting signal");

      myInputMode.AllowCreateEdge = false;
      myInputMode.AllowAddLabel = false;

      GraphControl.PanThreshold = 5;
      GraphControl.ViewPortAnimationBaseDurationFactor = 0.03;
      myInputMode.ShowHandleItems = GraphItemTypes.NONE;
      myInputMode.MoveUnselectedItems = false;
      GraphControl.AnimateScrollCommands = false;

      if (myInputMode.MoveInputMode == null)
      {
        // Used only if no move mode exists yet; the unconditional assignment further down replaces
        // it in any case.
        myInputMode.MoveInputMode = new MoveInputMode { SingleSelectionOnly = false, AllowPositionChange = false };
      }

      myInputMode.MarqueeSelectionInputMode.Enabled = false;

      myInputMode.DefaultCursor = Cursors.Hand;
      myInputMode.MarqueeSelectableItems = GraphItemTypes.LABEL | GraphItemTypes.BEND;
      myInputMode.AutoScrollMarginThreshold = 50;

      // With marquee selection disabled, dragging with the left button pans the view.
      myInputMode.MoveViewportInputMode.StartPanEvent = MouseEventType.MouseLeftDragged;
      myInputMode.MoveViewportInputMode.LockPanEvent = MouseEventType.MouseLeftPressed;
      myInputMode.MoveViewportInputMode.FinishPanEvent = MouseEventType.MouseLeftReleased;

      myInputMode.ShowHandleItems = GraphItemTypes.NONE;
      myInputMode.FocusableItems = GraphItemTypes.NODE;
      myInputMode.OutlineTestItems = GraphItemTypes.ALL;

      // Bracketed to Lifetime so the handler is removed when the lifetime ends; the selection
      // handlers at the end get the same treatment.
      Lifetime.AddBracket(() => { GraphControl.MouseRightButtonDown += GraphControl_MouseRightButtonDown; },
        () => { GraphControl.MouseRightButtonDown -= GraphControl_MouseRightButtonDown; });

      // Ctrl+Down or Ctrl+Right, with or without Shift, expands selected groups. Ctrl+Up and
      // Ctrl+Left collapse them, Ctrl+Y and Ctrl+Z fire redo and undo, and Delete raises
      // ItemDeletedSignal.
      var keyEventRecognizer = new KeyEventRecognizer();
      keyEventRecognizer.AddHandler(new KeyGesture(Key.Down, ModifierKeys.Control), ExpandItem);
      keyEventRecognizer.AddHandler(new KeyGesture(Key.Down, ModifierKeys.Control | ModifierKeys.Shift), ExpandItem);
      keyEventRecognizer.AddHandler(new KeyGesture(Key.Right, ModifierKeys.Control | ModifierKeys.Shift), ExpandItem);
      keyEventRecognizer.AddHandler(new KeyGesture(Key.Y, ModifierKeys.Control), Redo);
      keyEventRecognizer.AddHandler(new KeyGesture(Key.Z, ModifierKeys.Control), Undo);

      keyEventRecognizer.AddHandler(new KeyGesture(Key.Right, ModifierKeys.Control), ExpandItem);

      keyEventRecognizer.AddHandler(new KeyGesture(Key.Up, ModifierKeys.Control), CollapseItem);
      keyEventRecognizer.AddHandler(new KeyGesture(Key.Left, ModifierKeys.Control), CollapseItem);


      keyEventRecognizer.AddHandler(new KeyGesture(Key.Delete), Delete);

      myInputMode.KeyEventRecognizer = keyEventRecognizer;
      // A full layout is queued once the control is initialized.
      GraphControl.Initialized += this.GraphControl_Loaded;

      var itemHoverInputMode = new ItemHoverInputMode();
      itemHoverInputMode.HoverItems = GraphItemTypes.NODE | GraphItemTypes.EDGE;
      itemHoverInputMode.ItemHover += HoverInputModeOnItemHover;

      myInputMode.Add(itemHoverInputMode);

      // Allows moving one item at a time; when a drag ends, LayoutAfterDragging reroutes the edges
      // at the dragged nodes.
      myInputMode.MoveInputMode = new MoveInputMode
      {
        SingleSelectionOnly = true,
        AllowPositionChange = true
      };

      myInputMode.HandleInputMode.DragFinished += LayoutAfterDragging;
      GraphControl.RunOutlierOptimization = false;
      myInputMode.QueryItemToolTip += QueryItemToolTip;
      myInputMode.ToolTipEnabled = true;

      InitializeReparentingHandler();
      myInputMode.AllowCreateEdge = false;

      GraphControl.HorizontalScrollBarPolicy = ScrollBarVisibility.Hidden;
      GraphControl.VerticalScrollBarPolicy = ScrollBarVisibility.Hidden;
      GraphControl.InputMode = myInputMode;
      Lifetime.AddBracket(() => { GraphControl.Selection.ItemSelected += GraphControl_SelectionChanged; GraphControl.Selection.ItemDeselected += Selection_ItemDeselected; },
        () => { GraphControl.Selection.ItemSelected -= GraphControl_SelectionChanged; GraphControl.Selection.ItemDeselected -= Selection_ItemDeselected; });
    }

    /// <summary>
    /// Keeps mySelection in step with the control when an item is deselected.
    /// </summary>
    private void Selection_ItemDeselected(object source, YItemEventArgs<IModelItem> evt)
    {
      mySelection.SetSelected(evt.Item, false);
    }

    /// <summary>
    /// Keeps mySelection in step with the control when an item is selected.
    /// </summary>
    private void GraphControl_SelectionChanged(object sender, YItemEventArgs<IModelItem> evt)
    {
      mySelection.SetSelected(evt.Item, true);
    }

    private void GraphControl_Loaded(object sender, EventArgs eventArgs)
    {
      RefreshLayoutAll();
    }

    /// <summary>
    /// Hands reparenting during drags to MyReparentNodeHandler; subclasses may supply another
    /// handler.
    /// </summary>
    protected virtual void InitializeReparentingHandler()
    {
      myInputMode.ReparentNodeHandler = new MyReparentNodeHandler();
    }

    /// <summary>
    /// Reroutes only the edges at the nodes selected in the drag's input context; node positions
    /// stay where they were dropped.
    /// </summary>
    private void LayoutAfterDragging(object sender, ItemDraggingFinishedEventArgs e)
    {
      LayoutEdgesAtNodes(e.Context.GetSelection().SelectedNodes.AsList());
    }

    /// <summary>
    /// Only fires the redo grouping event; whatever subscribes to RedoEvent does the work.
    /// </summary>
    private void Redo(object sender, EventArgs e)
    {
      RedoEvent.FireIncoming();
    }

    /// <summary>
    /// Only fires the undo grouping event; whatever subscribes to UndoEvent does the work.
    /// </summary>
    private void Undo(object sender, EventArgs e)
    {
      UndoEvent.FireIncoming();
    }

    /// <summary>
    /// Runs through myItemHoveredEvent once hover settles, and does nothing if the hover was
    /// cleared. For a node, the kept set holds the node and its outgoing edges; for an edge, it
    /// holds the edge and both endpoint nodes. Kept items other than the hovered one get their
    /// normal styles back. The hovered item keeps its highlight, and every other node and edge is
    /// faded.
    /// </summary>
    private void HighlightHovered()
    {
      if (myHoveredModelItem == null)
        return;

      var adjacentNodes = new JetHashSet<IModelItem>();

      var node = myHoveredModelItem as INode;
      if (node != null)
      {
        adjacentNodes.Add(node);

        foreach (var edge in GraphControl.Graph.EdgesAt(node, AdjacencyTypes.OUTGOING))
        {
          adjacentNodes.Add(edge);
          var sourceNode = edge.SourcePort.Owner as INode;
          adjacentNodes.Add(sourceNode);
        }
      }

      var yEdge = myHoveredModelItem as IEdge;
      if (yEdge != null)
      {
        adjacentNodes.Add(yEdge);

        var sourceNode = yEdge.SourcePort.Owner as INode;
        if (sourceNode != null)
        {
          adjacentNodes.Add(sourceNode);
        }

        var targetNode = yEdge.TargetPort.Owner as INode;
        if (targetNode != null)
        {
          adjacentNodes.Add(targetNode);
        }
      }

      IEnumerable<IModelItem> modification;
      if (node != null)
      {
        // The hovered item is left out so the highlight set by HighlightNode or HighlightEdge
        // survives.
        modification = adjacentNodes.Except(node);
      }
      else
      {
        modification = adjacentNodes.Except(yEdge);
      }

      RefreshStyles(modification);

      DimAllExcept(adjacentNodes);
    }

    /// <summary>
    /// Walks every item of the displayed graph, but fades only non-group nodes and edges outside
    /// the set; group nodes and other item kinds keep their styles.
    /// </summary>
    private void DimAllExcept(JetHashSet<IModelItem> exclusionSet)
    {
      // fade all other items
      foreach (var item in GraphControl.Graph.CollectionModel)
      {
        if (exclusionSet.Contains(item)) continue;
        if (item is INode node && node.Tag is not IDiagramGroupNode) FadeNode(node);
        if (item is IEdge edge) FadeEdge(edge);
      }
    }

    protected virtual void FadeNode(INode node)
    {
      GraphControl.Graph.SetStyle(node, FadedNodeStyle);
      foreach (var label in node.Labels)
      {
        GraphControl.Graph.SetStyle(label, FadedNodeLabelStyle);
      }
    }

    /// <summary>
    /// Edges the folding view reports as foreshortened keep their current style.
    /// </summary>
    protected virtual void FadeEdge([NotNull] IEdge edge)
    {
      var isForeshortened = myCurrentFoldingGraph.IsForeshortened(edge);
      if (!isForeshortened)
        GraphControl.Graph.SetStyle(edge, FadedEdgesStyle);
    }

    /// <summary>
    /// Right-clicking an unselected item makes it the only selection, right-clicking a selected one
    /// keeps the whole selection, and right-clicking empty canvas clears it. Labels and ports count
    /// as their owners. The event is always marked handled. If hit testing finds no canvas object,
    /// the method returns without a menu. The menu is placed at the control-relative point, not the
    /// world one.
    /// </summary>
    private void GraphControl_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      var point = e.GetPosition(GraphControl);
      var pointD = GraphControl.ToWorldCoordinates(new PointD(point.X, point.Y));
      e.Handled = true;
      var canvasObject = GraphControl.GetCanvasObject(new PointD(pointD.X, pointD.Y));
      if (canvasObject == null)
      {
        return;
      }

      IModelItem item = null;
      if (canvasObject.UserObject is INode node)
      {
        item = node;
      }

      if (canvasObject.UserObject is ILabel label)
      {
        item = label.Owner;
      }

      if (canvasObject.UserObject is IPort port)
      {
        item = port.Owner;
      }

      if (canvasObject.UserObject is IEdge edge)
      {
        item = edge;
      }

      if (item != null)
      {
        if (!GraphControl.Selection.Contains(item))
        {
          GraphControl.Selection.Clear();
        }


        GraphControl.Selection.SetSelected(item, true);
      }
      else
      {
        GraphControl.Selection.Clear();
      }

      ShowContextMenu(point);
    }

    /// <summary>
    /// A null action group id from GetContextActionMenu suppresses the menu; otherwise the popup is
    /// queued on the shell for Lifetime.
    /// </summary>
    protected virtual void ShowContextMenu(Point position)
    {
      string sActionGroupId = GetContextActionMenu();
      if (sActionGroupId == null)
        return;
      myLocks.ExecuteOrQueue(Lifetime, "ShowPopupMenu", delegate
      {
        myActionBarManager.ShowPopupMenuInAvalonElement(Lifetime, myLocks, GraphControl,
          sActionGroupId, new Point(position.X, position.Y)
        );
      });
    }


    [CanBeNull]
    protected virtual string GetContextActionMenu()
    {
      return "BaseDiagramContextMenu";
    }

    /// <summary>
    /// Hover events are ignored during layout, and the rest runs queued under a read lock. Moving
    /// to empty space or a group node clears the hover first, which is needed because RefreshStyles
    /// does nothing while myHoveredModelItem is set. HighlightHovered returns at once when no item
    /// is hovered. Edge hover is handled before node hover, so moving from an edge to a node ends
    /// with the node as the hovered item.
    /// </summary>
    private void HoverInputModeOnItemHover(object sender, MouseHoverEventArgs args)
    {
      if(myIsLayouting)
        return;

      myLocks.ExecuteOrQueueReadLock(Lifetime, "OnHover",
        delegate
        {
          var item = args.Item;
          if (item == null || item.Tag is IDiagramGroupNode)
          {
            myHoveredModelItem = null;
            myItemHoveredEvent.FireIncomingDontProlongate();
            RefreshStyles();
            GraphControl.Invalidate();
            return;
          }

          ProcessEdgeHover(args);
          ProcessNodeHover(args);

          GraphControl.Invalidate();
        }
      );
    }

    /// <summary>
    /// Hovering an edge highlights it and schedules the dimming of unrelated items. Leaving an edge
    /// clears the hover and restores the edge's style if the edge is still displayed. It fully
    /// restores the source node but resets only the target node's style, not its labels.
    /// </summary>
    protected virtual void ProcessEdgeHover(MouseHoverEventArgs args)
    {
      if(myIsLayouting)
        return;
      if (args.Item is IEdge edge)
      {
        GraphControl.Cursor = Cursors.Hand;
        myHoveredModelItem = edge;
        HighlightEdge(edge);
        myItemHoveredEvent.FireIncoming();
      }

      if (args.OldItem is IEdge oldEdge)
      {
        myHoveredModelItem = null;

        if (!GraphControl.Graph.Contains(oldEdge))
        {
          return;
        }

        var diagramGraphEdge = oldEdge.Tag as IDiagramGraphEdge;
        var originalStyle = GetEdgeStyle(diagramGraphEdge, oldEdge);

        GraphControl.Graph.SetStyle(oldEdge, originalStyle);


        var sourceNode = oldEdge.SourcePort.Owner as INode;
        if (sourceNode != null)
        {
          var sourceDiagramGraphNode = sourceNode.Tag as IDiagramGraphNode;
          RefreshNodeAndLabelsStyle(sourceDiagramGraphNode, sourceNode);
        }


        var targetNode = oldEdge.TargetPort.Owner as INode;
        if(targetNode != null)
        {
          var style = GetNodeStyle(targetNode.Tag as IDiagramGraphNode, sourceNode);
          GraphControl.Graph.SetStyle(targetNode, style);
        }
      }
    }

    /// <summary>
    /// Group nodes are skipped entirely, and labels no longer in the displayed graph are left
    /// alone. Resizing comes after label styling and follows the labels' current layout.
    /// </summary>
    protected virtual void RefreshNodeAndLabelsStyle(IDiagramGraphElement diagramGraphNode, INode targetNode)
    {
      if (diagramGraphNode is IDiagramGroupNode)
        return;
      var nodeStyle = GetNodeStyle(diagramGraphNode, targetNode);
      GraphControl.Graph.SetStyle(targetNode, nodeStyle);

      foreach (var label in targetNode.Labels)
      {
        if (GraphControl.Graph.Contains(label))
        {
          var labelNodeStyle = GetNodeLabelStyle(diagramGraphNode, label);
          GraphControl.Graph.SetStyle(label, labelNodeStyle);
        }
      }

      SetNodeSize(diagramGraphNode, targetNode);
    }

    /// <summary>
    /// The node becomes as wide as its widest label plus 100 and as tall as its tallest label plus
    /// 50, keeping its corner; a 180 by 40 label gives 280 by 90. The node needs at least one
    /// label, since Max throws on an empty sequence.
    /// </summary>
    protected virtual void SetNodeSize(IDiagramGraphElement diagramGraphNode,INode targetNode)
    {
      var labelWidth = targetNode.Labels.Max(label => label.Layout.Width);
      var labelHeight = targetNode.Labels.Max(label => label.Layout.Height);
      var width = labelWidth + 100;
      var height = labelHeight + 50;
      FullGraph.SetBounds(targetNode, new RectD(targetNode.Layout.X, targetNode.Layout.Y, width, height));
    }

    /// <summary>
    /// Uses a clone of the element's normal polyline style with a pen 2 units thicker, so 5 becomes
    /// 7, and the shared style objects are not altered. Edges without a view-model edge Tag, and
    /// edges with a non-polyline style, stay unhighlighted.
    /// </summary>
    private void HighlightEdge(IEdge edge)
    {
      var diagramGraphEdge = edge.Tag as IDiagramGraphEdge;
      if (diagramGraphEdge == null)
        return;

      var bezierEdgeStyle = GetEdgeStyle(diagramGraphEdge, edge) as PolylineEdgeStyle;

      if (bezierEdgeStyle != null)
      {
        var cloneToChange = bezierEdgeStyle.Pen.Clone();
        cloneToChange.Thickness = cloneToChange.Thickness + 2;
        var highlightedStyle = bezierEdgeStyle.Clone() as PolylineEdgeStyle;
        if (highlightedStyle != null)
        {
          highlightedStyle.Pen = cloneToChange;
          GraphControl.Graph.SetStyle(edge, highlightedStyle);
        }
      }
    }

    /// <summary>
    /// Group nodes never become the hovered item. Leaving a node is not handled here; it reaches
    /// the null-item branch of HoverInputModeOnItemHover, or a new hover replaces it.
    /// </summary>
    protected virtual void ProcessNodeHover(MouseHoverEventArgs args)
    {
      if (myIsLayouting)
        return;
      if (args.Item is INode node)
      {
        if (node.Tag is IDiagramGroupNode)
          return;
        GraphControl.Cursor = Cursors.Hand;
        myHoveredModelItem = node;
        HighlightNode(node);
      }
    }

    /// <summary>
    /// Only labels without a Tag switch to the highlighted label style; tagged labels keep theirs.
    /// Firing the hover event schedules HighlightHovered to dim the rest.
    /// </summary>
    protected virtual void HighlightNode(INode node)
    {
      var highlightedStyle = GetHighlightedStyle(node);
      GraphControl.Graph.SetStyle(node, highlightedStyle);

      foreach (ILabel label in node.Labels)
      {
        if (label.Tag == null)
        {
          GraphControl.Graph.SetStyle(label, HighlightedNodeLabelStyle);
        }
      }

      myItemHoveredEvent.FireIncoming();
    }

    /// <summary>
    /// The base returns the same style for every node; subclasses can vary it per node.
    /// </summary>
    protected virtual INodeStyle GetHighlightedStyle(INode node)
    {
      return HighlightedNodeStyle;
    }


    /// <summary>
    /// Exports exactly the current viewport at scale 1, after ShowCustom has had a chance to change
    /// the display. The control's background is used, or WhiteSmoke when it is unset.
    /// </summary>
    public virtual void ExportToPng(FileSystemPath path)
    {
      try
      {
        ShowCustom();

        // Calculate the bounds
        var bounds = GraphControl.Viewport;
        var provider = new FixedContentBoundsProviderBase(bounds);
        var pngExporter = new PngExporter(provider);
        pngExporter.OutputFormat = "image/png";
        pngExporter.Background =  GraphControl.Background ?? Brushes.WhiteSmoke;
        pngExporter.Scale = 1;
        var stream = new FileStream(path.FullPath, FileMode.Create, FileAccess.Write);
        pngExporter.Export(GraphControl, stream);
        stream.Flush();
        stream.Close();
      }
      finally
      {
        // Runs whether or not the export succeeded and removes every label of the displayed graph.
        // The list is copied first so the collection is not changed while enumerated, and the
        // control is then repainted.
        var labels = GraphControl.Graph.Labels.ToList();
        foreach (var label in labels)
        {
          GraphControl.Graph.Remove(label);
        }

        GraphControl.Invalidate();
      }
    }

    protected virtual void ShowCustom()
    {
    }

    /// <summary>
    /// Keyboard collapse acts on the mirrored selection, copied first because collapsing changes
    /// the graph; non-group nodes are ignored.
    /// </summary>
    private void CollapseItem(object sender, EventArgs e)
    {
      foreach (var node in Selection.SelectedNodes.ToList())
      {
        if (node.Tag is IDiagramGroupNode)
        {
          myCurrentFoldingGraph.Collapse(node);
        }
      }
    }

    /// <summary>
    /// Maps the view-model group to its master node and then to its folding-view counterpart, and
    /// does nothing when either is missing. Collapsing fires OnGroupCollapsed, which queues a full
    /// layout.
    /// </summary>
    public void CollapseItem(IDiagramGroupNode diagramGraphNode)
    {
      if (myContentToYFilesMapper.TryGetValue(diagramGraphNode) is INode yNode)
      {
        var foldedNode = myCurrentFoldingGraph.GetFoldedNode(yNode);
        if (foldedNode != null)
        {
          myCurrentFoldingGraph.Collapse(foldedNode);
        }
      }
    }

    /// <summary>
    /// Uses the same lookup as CollapseItem; expanding fires OnGroupExpanded, which queues a full
    /// layout.
    /// </summary>
    public void ExpandItem(IDiagramGroupNode diagramGraphNode)
    {
      if (myContentToYFilesMapper.TryGetValue(diagramGraphNode) is INode yNode)
      {
        var foldedNode = myCurrentFoldingGraph.GetFoldedNode(yNode);
        if (foldedNode != null)
        {
          myCurrentFoldingGraph.Expand(foldedNode);
        }
      }
    }

    /// <summary>
    /// Keyboard expand opens the selected groups one level only, whereas ExpandAll recurses.
    /// </summary>
    private void ExpandItem(object sender, EventArgs e)
    {
      foreach (var node in Selection.SelectedNodes.ToList())
      {
        if (node.Tag is IDiagramGroupNode)
        {
          myCurrentFoldingGraph.Expand(node);
        }
      }
    }

    /// <summary>
    /// Rebuilds the master graph from the view model: nodes first, then groups, then edges, because
    /// edges need both endpoints mapped. The mappers are not cleared here, so entries for rebuilt
    /// elements are overwritten. Edges without a target are skipped.
    /// </summary>
    protected void BuildYFilesGraph()
    {
      Assertion.AssertNotNull(ViewModelGraph, "myViewModelGraph equals null");

      myFullGraph.Clear();

      // First, create all nodes
      foreach (var node in ViewModelGraph.Nodes)
      {
        CreateNodeOrGroup(node);
      }

      foreach (var group in ViewModelGraph.GroupNodes)
      {
        CreateNodeOrGroup(group);
      }

      // Then, create all edges.
      foreach (var edge in ViewModelGraph.Edges)
      {
        if (edge.Target == null)
        {
          continue;
        }

        CreateEdge(edge);
      }
    }


    /// <summary>
    /// Creates the edge in the master graph between the mapped endpoint nodes and registers it in
    /// both mappers. Returns null without creating anything when the target is missing or either
    /// endpoint has no node yet.
    /// </summary>
    protected virtual IEdge CreateEdge(IDiagramGraphEdge edge)
    {
      var sourceNode = myContentToYFilesMapper.TryGetValue(edge.Source) as INode;
      if (edge.Target == null)
      {
        return null;
      }
      var targetNode = myContentToYFilesMapper.TryGetValue(edge.Target) as INode;


      if (sourceNode == null || targetNode == null)
      {
        return null;
      }

      var yEdge = myFullGraph.CreateEdge(sourceNode, targetNode);
      yEdge.Tag = edge;
      var presentedEdgeStyle = GetEdgeStyle(edge, yEdge);
      myFullGraph.SetStyle(yEdge, presentedEdgeStyle);

      myVisualMapper.SetValue(yEdge, edge);
      myContentToYFilesMapper[edge] = yEdge;

      return yEdge;
    }

    /// <summary>
    /// The base returns the master graph's default edge style, which InitializeEdgeStyle sets to
    /// DefaultEdgeStyle; the refresh paths skip a null result.
    /// </summary>
    [CanBeNull]
    protected virtual IEdgeStyle GetEdgeStyle(IDiagramGraphEdge edge, IEdge yEdge)
    {
      return myFullGraph.EdgeDefaults.Style;
    }

    /// <summary>
    /// The label is added before sizing, because SetNodeSize measures the labels. Group elements
    /// are also recorded in myGroupNodes. A null style from GetNodeStyle leaves the graph's default
    /// node style in place.
    /// </summary>
    protected virtual INode CreateNodeOrGroup(IDiagramGraphElement node)
    {
      var yNode = myFullGraph.CreateNode();
      AssignTag(node, yNode);

      AddLabel(node, yNode);

      if (node is IDiagramGroupNode groupNode)
      {
        myGroupNodes[groupNode] = yNode;
      }

      var presentedNodeStyle = GetNodeStyle(node, yNode);

      if (presentedNodeStyle != null)
      {
        myFullGraph.SetStyle(yNode, presentedNodeStyle);
      }

      SetNodeSize(node, yNode);

      myContentToYFilesMapper[node] = yNode;
      myVisualMapper.SetValue(yNode, node);

      return yNode;
    }

    /// <summary>
    /// The Tag is how hover, restyling, folding and selection code find the view-model element; an
    /// override that stores anything else makes those paths skip the node.
    /// </summary>
    protected virtual void AssignTag(IDiagramGraphElement node, INode yNode)
    {
      yNode.Tag = node;
    }

    /// <summary>
    /// Group labels sit at the top, inside the node. A group's label goes on the displayed graph
    /// only when the node is shown there as a collapsed folder; otherwise it goes on the master
    /// graph. Non-group labels always go on the master graph, with text and style from the virtual
    /// hooks.
    /// </summary>
    protected virtual void AddLabel(IDiagramGraphElement node, INode yNode)
    {
      var diagramGraph = FullGraph;
      if (node is IDiagramGroupNode groupNode)
      {
        if (myCurrentFoldingGraph.Graph.Contains(yNode) &&
            !myCurrentFoldingGraph.IsGroupNode(yNode))
        {
          diagramGraph = GraphControl.Graph;
        }

        diagramGraph.AddLabel(yNode, InteriorLabelModel.North, GroupNodeLabelStyle, groupNode.Name);
      }
      else
      {
        var nodeName = GetNonGroupNodeName(node);
        var label = myFullGraph.AddLabel(yNode, nodeName);
        var labelStyle = GetNodeLabelStyle(node, label);
        myFullGraph.SetStyle(label, labelStyle);
      }
    }


    /// <summary>
    /// Hook called for every new node from UpdateYFilesGraph, with a null group for non-group
    /// nodes; the base does nothing.
    /// </summary>
    protected virtual void CollapaseNodeIfNeeded(IDiagramGroupNode groupNode, INode yNode)
    {
    }

    protected virtual string GetNonGroupNodeName(IDiagramGraphElement node)
    {
      var nodeName = node.Name;

      return nodeName;
    }

    /// <summary>
    /// Group elements get the group label style; everything else gets the item label style.
    /// </summary>
    protected virtual ILabelStyle GetNodeLabelStyle(IDiagramGraphElement node, ILabel label)
    {
      if (node is IDiagramGroupNode)
      {
        return GroupNodeLabelStyle;
      }

      return ItemNodeLabelStyle;
    }

    protected virtual INodeStyle GetNodeStyle(IDiagramGraphElement diagramNode, INode yNode)
    {
      return RegularItemNodeStyle;
    }


    /// <summary>
    /// Registers myVisualMapper on the displayed graph under VisualMapperTag, so it must run after
    /// FoldGraph has set GraphControl.Graph.
    /// </summary>
    private void InitGraphMappers()
    {
      if (FullGraph != null)
      {
        GraphControl.Graph.MapperRegistry.AddMapper(VisualMapperTag, myVisualMapper);
      }
    }

    /// <summary>
    /// Returns master-graph nodes for those new elements of the diff that are already mapped; edges
    /// and unmapped elements are dropped.
    /// </summary>
    internal IEnumerable<INode> GetAffectedNodes(GraphDiff graphDiff)
    {
      var nodes = new LocalList<INode>();
      foreach (var newElement in graphDiff.NewElements)
      {
        if (myContentToYFilesMapper.ContainsKey(newElement))
        {
          var modelItem = myContentToYFilesMapper[newElement];
          if (modelItem is INode yNode)
          {
            nodes.Add(yNode);
          }
        }
      }

      return nodes.ResultingList();
    }


    /// <summary>
    /// Queues a layout after the debounce interval; whether it is incremental depends on
    /// myIncrementalNodes at the moment it fires.
    /// </summary>
    public virtual void RefreshLayoutIncremental()
    {
      myDoLayoutGroupingEvent.FireIncoming();
    }

    /// <summary>
    /// Clearing the pending nodes first makes the queued run a full layout, unless a
    /// QueueIncrementalLayout call refills the list before it fires.
    /// </summary>
    public virtual void RefreshLayoutAll()
    {
      myIncrementalNodes.Clear();
      myDoLayoutGroupingEvent.FireIncoming();
    }

    /// <summary>
    /// Iterates over a copy because collapsing changes the displayed nodes. A group nested in an
    /// already collapsed group is no longer displayed and fails the Contains check. Each collapse
    /// also queues a debounced layout through OnGroupCollapsed, on top of the immediate LayoutAll.
    /// </summary>
    public void CollapseAll()
    {
      foreach (var yNode in GraphControl.Graph.Nodes.ToList())
      {
        if (myCurrentFoldingGraph.Graph.Contains(yNode))
        {
          var dataItem = yNode.Tag as IDiagramGroupNode;
          if (dataItem != null)
          {
            myCurrentFoldingGraph.Collapse(yNode);
          }
        }
      }

      LayoutAll();
    }

    /// <summary>
    /// Expands every displayed group and all its group descendants, then lays out at once; each
    /// expansion also queues a debounced layout through OnGroupExpanded.
    /// </summary>
    public void ExpandAll()
    {
      foreach (var yNode in GraphControl.Graph.Nodes.ToList())
      {
        var dataItem = yNode.Tag as IDiagramGroupNode;
        if (dataItem != null)
        {
          ExpandNodeRecursive(yNode);
        }
      }

      LayoutAll();
    }

    /// <summary>
    /// Flattens the selected nodes to leaf view-model nodes, descending through groups. Nothing is
    /// de-duplicated, so selecting a group together with one of its members returns that member
    /// twice.
    /// </summary>
    public ICollection<IDiagramGraphNode> GetSelectedLeafNodes()
    {
      var diagramGraphNodes = new LocalList<IDiagramGraphNode>();
      foreach (var yNode in Selection.SelectedNodes)
      {
        var dataItem = yNode.Tag as IDiagramGraphElement;

        if (dataItem != null)
        {
          diagramGraphNodes.AddRange(GetNestedItemsRecursive(dataItem));
        }
      }

      return diagramGraphNodes.ResultingList();
    }

    /// <summary>
    /// Returns the view-model elements of every selected item whose Tag is an element, nodes and
    /// edges alike.
    /// </summary>
    public virtual ICollection<IDiagramGraphElement> GetSelectedElements()
    {
      var diagramGraphNodes = new LocalList<IDiagramGraphElement>();
      foreach (var yNode in Selection)
      {
        var dataItem = yNode.Tag as IDiagramGraphElement;

        if (dataItem != null)
        {
          diagramGraphNodes.Add(dataItem);
        }
      }

      return diagramGraphNodes.ResultingList();
    }

    /// <summary>
    /// Builds a single bottom-to-top orthogonal hierarchic layouter at LayoutIndex; LayoutAll needs
    /// the list to hold at least one entry.
    /// </summary>
    protected virtual void InitializeLayouters()
    {
      myLayouters.Clear();
      var layouter = new HierarchicLayouter
      {
        LayoutOrientation = LayoutOrientation.BOTTOM_TO_TOP,
        OrthogonalRouting = true, BackLoopRouting = true,NodeToNodeDistance = 40,MinimumLayerDistance = 10, EdgeToEdgeDistance = 20
      };
      layouter.NodePlacer = new SimplexNodePlacer {BaryCenterMode = true, BreakLongSegments = true};
      myLayouters.Add(layouter);
    }

    /// <summary>
    /// Applies the layout to the displayed graph, then Align animates with the same layouter.
    /// myIsLayouting stays true until that animation finishes, which blocks hover and partial
    /// layouts in the meantime.
    /// </summary>
    protected virtual void LayoutAll()
    {
      myIsLayouting = true;
      GraphControl.Graph.ApplyLayout(myLayouters[LayoutIndex]);
      Align(myLayouters[LayoutIndex]);
    }

    /// <summary>
    /// Reroutes only the edges touching the given nodes or their hierarchy children, and keeps
    /// every node in place because no node is flagged. The edge flags are set true for one
    /// PartialLayouter run and reset to false afterwards, so later partial layouts treat those
    /// edges as fixed again. Ignored while another layout runs.
    /// </summary>
    public virtual void LayoutEdgesAtNodes(List<INode> affectedNodes)
    {
      if (myIsLayouting)
        return;

      var edgesToLayout = new JetHashSet<IEdge>();

      var mapper = GraphControl.Graph.MapperRegistry.GetMapper<IEdge, bool>(PartialLayouter.PartialEdgesDpKey);

      foreach (var node in affectedNodes)
      {
        edgesToLayout.AddRange(GraphControl.Graph.EdgesAt(node));
        var children = myCurrentFoldingGraph.Hierarchy.GetChildren(node);
        foreach (var child in children)
        {
          edgesToLayout.AddRange(GraphControl.Graph.EdgesAt(child));
        }
      }

      foreach (var edge in edgesToLayout)
      {
        mapper[edge] = true;
      }

      var layouter = new PartialLayouter
      {
        FromSketchMode = true, AllowAlgorithmSwitching = true, MaximumDuration = 10,
        EdgeRoutingStrategy = EdgeRoutingStrategy.ORTHOGONAL, LayoutOrientation = PartialLayoutOrientation.BOTTOM_TO_TOP
      };

      myIsLayouting = true;
      GraphControl.Graph.ApplyLayout(layouter);

      foreach (var edge in edgesToLayout)
      {
        mapper[edge] = false;
      }

      myIsLayouting = false;
      GraphControl.FitGraphBounds();
    }


    /// <summary>
    /// Runs a 200 ms animation with 30-unit insets; its completion handler is the only place where
    /// LayoutAll's myIsLayouting is cleared.
    /// </summary>
    protected virtual void Align(ILayouter layouter)
    {
      var graphControlAnimation = new GraphControlAnimation(GraphControl, layouter);
      graphControlAnimation.QuietMode = true;
      graphControlAnimation.Duration = TimeSpan.FromMilliseconds(200);
      graphControlAnimation.Insets = new InsetsD(30);
      graphControlAnimation.AnimationFinished = delegate(object sender, EventArgs e)
      {
        myIsLayouting = false;
      };
      graphControlAnimation.Start();
      GraphControl.FitGraphBounds();
    }

    /// <summary>
    /// Collects the leaf nodes beneath an element. A group contributes the leaves of all its nested
    /// elements, a plain node contributes itself, and anything else, such as an edge, contributes
    /// nothing. Group A holding node x, edge e and group B with node y yields x and y.
    /// </summary>
    public ICollection<IDiagramGraphNode> GetNestedItemsRecursive(IDiagramGraphElement element)
    {
      var diagramGraphNodes = new LocalList<IDiagramGraphNode>();

      if (element is IDiagramGroupNode groupNode)
      {
        foreach (var nestedElement in groupNode.NestedElements)
        {
          var childNodes = GetNestedItemsRecursive(nestedElement);
          diagramGraphNodes.AddRange(childNodes);
        }
      }
      else if (element is IDiagramGraphNode diagramGraphNode)
      {
        if (!(diagramGraphNode is IDiagramGroupNode))
        {
          diagramGraphNodes.Add(diagramGraphNode);
        }

        return diagramGraphNodes.ResultingList();
      }

      return diagramGraphNodes.ResultingList();
    }

    /// <summary>
    /// Only raises ItemDeletedSignal with the selected view-model elements; nothing is removed from
    /// the graphs here.
    /// </summary>
    private void Delete(object sender, EventArgs e)
    {
      ICollection<IDiagramGraphElement> diagramGraphNodes = GetSelectedElements();
      ItemDeletedSignal.Fire(diagramGraphNodes);
    }

    /// <summary>
    /// Expands the node, then recurses into its hierarchy children tagged as groups, so nested
    /// groups open at every depth.
    /// </summary>
    private void ExpandNodeRecursive(INode selectedNode)
    {
      myCurrentFoldingGraph.Expand(selectedNode);
      var children = myCurrentFoldingGraph.Hierarchy.GetChildren(selectedNode);
      foreach (var child in children)
      {
        if (child.Tag is IDiagramGroupNode)
        {
          ExpandNodeRecursive(child);
        }
      }
    }

    /// <summary>
    /// Replaces the control's selection with the mapped items of the given elements; elements
    /// without a mapped item are skipped.
    /// </summary>
    public void Select(IEnumerable<IDiagramGraphElement> graphElements)
    {
      GraphControl.Selection.Clear();
      foreach (var graphElement in graphElements)
      {
        var modelItem = myContentToYFilesMapper.TryGetValue(graphElement);
        if(modelItem != null)
          GraphControl.Selection.SetSelected(modelItem, true);
      }
    }


    /// <summary>
    /// The WPF control hosting the graph, for embedding in the surrounding UI.
    /// </summary>
    public virtual Control WindowControl => myGraphControlWindowBase;



    /// <summary>
    /// Collects displayed nodes for the diff's new elements, skipping unmapped elements and those
    /// not displayed as nodes, then queues an incremental layout. The new list replaces any pending
    /// one, so two calls within the debounce interval lay out only the second diff's nodes.
    /// </summary>
    public void QueueIncrementalLayout(GraphDiff diff, int previousNodesCount)
    {
      var newNodes = new List<INode>();

      foreach (var diagramElement in diff.NewElements)
      {
        var element = myContentToYFilesMapper.TryGetValue(diagramElement);
        if (element == null)
          continue;

        var node = myCurrentFoldingGraph.GetFoldedNode(element) as INode;
        if (node != null)
        {
          newNodes.Add(node);
        }
      }

      myIncrementalNodes = newNodes;
      RefreshLayoutIncremental();
    }

    /// <summary>
    /// Above 150 pending nodes, a full layout runs instead. Otherwise the new nodes get layer
    /// hints, and every edge at them or at their hierarchy children gets a sequence hint. The
    /// result is morphed in over 0.8 seconds, and only when the morph ends is the hints mapper
    /// removed and myIsLayouting cleared.
    /// </summary>
    protected virtual void LayoutIncrementalInternal()
    {
      if(myIsLayouting)
        return;

      if (myIncrementalNodes.Count > 150)
      {
        LayoutAll();
        return;
      }

      var layouter = new HierarchicLayouter { OrthogonalRouting = true, BackLoopRouting = true,
        LayoutOrientation = LayoutOrientation.BOTTOM_TO_TOP
      };

      layouter.NodePlacer = new SimplexNodePlacer {BaryCenterMode = true, BreakLongSegments = true};

      var hintsMapper = GraphControl.Graph.MapperRegistry.AddMapper<IModelItem, object>(HierarchicLayouter.IncrementalHintsDpKey);

      var factory = layouter.CreateIncrementalHintsFactory();

      foreach (var yNode in myIncrementalNodes)
      {
        hintsMapper[yNode] = factory.CreateLayerIncrementallyHint(yNode);
      }

      JetHashSet<IEdge> allEdgesAtIncrementalNodes = new JetHashSet<IEdge>();

      foreach (var incrementalNode in myIncrementalNodes)
      {
        allEdgesAtIncrementalNodes.AddRange(GraphControl.Graph.EdgesAt(incrementalNode));

        var children = myCurrentFoldingGraph.Hierarchy.GetChildren(incrementalNode);

        foreach (var child in children)
        {
          allEdgesAtIncrementalNodes.AddRange(GraphControl.Graph.EdgesAt(child));
        }
      }

      foreach (var edge in allEdgesAtIncrementalNodes)
      {
        hintsMapper[edge] = factory.CreateSequenceIncrementallyHint(edge);
      }

      myIsLayouting = true;
      layouter.LayoutMode = LayoutMode.INCREMENTAL;
      GraphControl.MorphLayout(layouter, TimeSpan.FromSeconds(0.8), delegate
      {
        GraphControl.Graph.MapperRegistry.RemoveMapper(HierarchicLayouter.IncrementalHintsDpKey);
        myIsLayouting = false;
      });
      // The list is emptied at once, before the animation completes.
      myIncrementalNodes.Clear();
    }


    public Selection Selection => mySelection;

    /// <summary>
    /// Works like LayoutEdgesAtNodes but also flags the nodes themselves, so PartialLayouter may
    /// move them, and resets all flags after the run. Unlike LayoutEdgesAtNodes, it does not check
    /// myIsLayouting first.
    /// </summary>
    public void LayoutNodes(ICollection<INode> nodesToLayout)
    {
      var partialNodesMap = GraphControl.Graph.MapperRegistry.GetMapper<INode, bool>(PartialLayouter.PartialNodesDpKey);
      var partialEdgesMap = GraphControl.Graph.MapperRegistry.GetMapper<IEdge, bool>(PartialLayouter.PartialEdgesDpKey);

      var edgesToLayout = new JetHashSet<IEdge>();
      foreach (var node in nodesToLayout)
      {
       edgesToLayout.AddRange(GraphControl.Graph.EdgesAt(node));
        var children = myCurrentFoldingGraph.Hierarchy.GetChildren(node);
        foreach (var child in children)
        {
          edgesToLayout.AddRange(GraphControl.Graph.EdgesAt(child));

        }
      }

      foreach (var node in nodesToLayout)
      {
        partialNodesMap[node] = true;
      }

      foreach (var edge in edgesToLayout)
      {
        partialEdgesMap[edge] = true;
      }

      PartialLayouter layouter = new PartialLayouter();
      layouter.FromSketchMode = true;
      layouter.AllowAlgorithmSwitching = true;
      layouter.MaximumDuration = 5;

      myIsLayouting = true;

      GraphControl.Graph.ApplyLayout(layouter);

      foreach (var node in nodesToLayout)
      {
        partialNodesMap[node] = false;
      }

      foreach (var edge in edgesToLayout)
      {
        partialEdgesMap[edge] = false;
      }

      myIsLayouting = false;

      GraphControl.FitGraphBounds();
    }


    /// <summary>
    /// Empties the master graph, the displayed and grouped graphs, the folding view and all
    /// mappings, then swaps in an empty view model. Styles, layouters and event subscriptions are
    /// kept.
    /// </summary>
    public virtual void ClearGraph()
    {
      FullGraph.Clear();
      if (GraphControl != null)
      {
        GraphControl.Graph.Clear();
      }

      if (myGroupedGraph != null && myGroupedGraph.Graph != null)
      {
        myGroupedGraph.Graph.Clear();
      }

      myGroupNodes.Clear();
      myContentToYFilesMapper.Clear();
      myVisualMapper.Clear();
      if (myCurrentFoldingGraph != null && myCurrentFoldingGraph.Graph != null)
      {
        myCurrentFoldingGraph.Graph.Clear();
      }

      ViewModelGraph = new SimpleDiagramGraph();
      if (GraphControl != null)
      {
        GraphControl.Invalidate();
      }
    }


    /// <summary>
    /// Configures and returns the one cached EdgeRouter, so every caller gets the same instance
    /// with the same settings. It uses the default routing style with no penalty for turns. First
    /// segments are at least 20 long and last segments at least 5, with no source or target gap and
    /// a minimum distance of 30. There is no grid, and bend reduction is medium.
    /// </summary>
    protected EdgeRouter PolylineEdgeRouter()
    {
      var polylineEdgeRouter = GetEdgeRouter();
      polylineEdgeRouter.RoutingStyle = RoutingStyle.ROUTING_STYLE_DEFAULT;
      PolylineEdgeRouterScope scope = polylineEdgeRouter.Scope;
      var aestheticCriteria = scope.AestheticCriteria;
      aestheticCriteria.LocalSpacingCostReduction = 3;
      aestheticCriteria.TurningsCostWeight = 0;
      scope.MinimumFirstSegmentLength = 20;
      scope.MinimumLastSegmentLength = 5;
      scope.MinimumSourceGap = 0.0;
      scope.MinimumTargetGap = 0.0;
      polylineEdgeRouter.MinimumDistance = 30;
      polylineEdgeRouter.Grid = null;
      polylineEdgeRouter.IsOptimizing = false;
      polylineEdgeRouter.OptimizeLayoutOnly = true;
      polylineEdgeRouter.Threads = 90;
      scope.BendReductionLevel = BendReductionLevel.MEDIUM_BEND_REDUCTION;
      return polylineEdgeRouter;
    }


    public void PrintCurrentTime()
    {
    }

    private EdgeRouter myEdgeRouter;

    /// <summary>
    /// Created on first use and reused afterwards.
    /// </summary>
    private EdgeRouter GetEdgeRouter()
    {
      return myEdgeRouter ?? (myEdgeRouter = new EdgeRouter());
    }


    /// <summary>
    /// Rebuilds every style and layouter from the current theme and recreates the layout grouping
    /// event. Items already in the graphs keep their old style objects until a RefreshStyles call.
    /// </summary>
    public void ReInitColorsAndStyles()
    {
      InitializeStyles();
    }

    protected static int GroupNodeHeight = 150;

    /// <summary>
    /// Group background colours for each theme, shared by GetLevelBackgroundColor and
    /// GetLevelBorderColor.
    /// </summary>
    protected static Color DarkGroupInLight = Color.FromRgb(0xBF, 0xBF, 0xBF);

    protected static Color LightGroupInLight = Color.FromRgb(0xf2, 0xf2, 0xf2);

    protected static Color DarkGroupInDark = System.Windows.Media.Colors.Black;


    protected static Color LightGroupInDark = Color.FromRgb(0x33, 0x33, 0x33);

    /// <summary>
    /// Nesting levels alternate between the darker and lighter group colour of the current theme,
    /// counted from maxLevel: with maxLevel 3, levels 0 and 2 are darker and levels 1 and 3 are
    /// lighter.
    /// </summary>
    protected virtual Color GetLevelBackgroundColor(int level, int maxLevel)
    {
      var darker = (maxLevel - level) % 2 == 1;
      return IsDarkTheme ? (darker ? DarkGroupInDark : LightGroupInDark) : (darker ? DarkGroupInLight : LightGroupInLight);
    }

    /// <summary>
    /// Borders always use the theme's darker group colour, whatever the level.
    /// </summary>
    protected virtual Color GetLevelBorderColor(int level, int maxLevel)
    {
      return IsDarkTheme ? DarkGroupInDark : DarkGroupInLight;
    }
  }
}
