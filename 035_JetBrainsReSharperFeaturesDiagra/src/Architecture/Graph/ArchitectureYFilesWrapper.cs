/*
 * Supplies the yFiles graph control with styles for an architecture dependency graph. Node, edge
 * and label styles are picked from each element's kind (new, removed, regular) and its validity,
 * and, while metrics are shown, from the weight of each module-to-module reference. The
 * theme-dependent brushes and styles built in the Initialize*Style overrides are reused later by
 * the style getters and fade methods. GetEdgeStyle and FadeEdge both read the metrics flag, which
 * is set through ShowMetrics or UpdateYFilesGraph. Double-clicking a node navigates to its project
 * model element under a read lock.
 */
using System.Windows;
using System.Windows.Media;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Components.Theming;
using JetBrains.Application.UI.Diagramming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.Settings;
using JetBrains.DataFlow;
using JetBrains.Diagramming.Wrapper;
using JetBrains.Diagramming.DiagramsAPI.Graph;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Navigation.NavigationExtensions;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Graph;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Util;
using yWorks.Canvas.Input;
using yWorks.Canvas.Model;
using yWorks.Support;
using yWorks.yFiles.UI;
using yWorks.yFiles.UI.Drawing;
using yWorks.yFiles.UI.Labels;
using yWorks.yFiles.UI.LabelModels;
using yWorks.yFiles.UI.Model;
using Font = System.Drawing.Font;
using FontStyle = System.Drawing.FontStyle;
using JetBrains.Annotations;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Graph
{
  public class ArchitectureYFilesWrapper : YFilesGraphWrapperBase
  {
    /// <summary>
    /// When true, module references with a weight are drawn by weight. GetEdgeStyle and FadeEdge
    /// read it.
    /// </summary>
    private bool myShowMetrics;
    /// <summary>
    /// Brush for weighted edges in FadeEdge. InitializeEdgeStyle sets it and picks the shade by
    /// theme.
    /// </summary>
    private SolidColorBrush myDimmedWeightedEdgeColor;
    /// <summary>
    /// Button style for collapsing group nodes, read from the merged CustomTemplates dictionary.
    /// </summary>
    private readonly Style myToggleButtonStyle;
    private SolidColorBrush myDefaultWeightedEdgeColor;

    /// <summary>
    /// May be null, and then double-click navigation does nothing.
    /// </summary>
    [CanBeNull]
    private readonly ISolution mySolution;
    private readonly IMainWindowPopupWindowContext myMainWindowPopupWindowContext;

    public ArchitectureYFilesWrapper(
      IArcitectureViewGraph graph,
      Lifetime lifetime,
      IActionBarManager actionBarManager,
      IUIApplication uiApplication,
      [CanBeNull] ISolution solution,
      IMainWindowPopupWindowContext mainWindowPopupWindowContext,
      IColorThemeManager colorThemeManager)
      : base(graph, lifetime, actionBarManager, uiApplication, colorThemeManager)
    {
      mySolution = solution;
      // The Source is set between BeginInit and EndInit so the dictionary loads before it is
      // merged. Merging it into the control's resources lets its templates resolve inside the
      // graph control.
      var dictionary = new ResourceDictionary();
      dictionary.BeginInit();
      dictionary.Source = new System.Uri("pack://application:,,,/JetBrains.ReSharper.Features.Diagramming;Component/src/Architecture/UI/CustomTemplates.xaml");
      dictionary.EndInit();
      GraphControl.Resources.MergedDictionaries.Add(dictionary);
      myToggleButtonStyle = (Style)dictionary["CollapsibleButtonStyle"];
      myMainWindowPopupWindowContext = mainWindowPopupWindowContext;
    }

    public bool ShowMetrics
    {
      get { return myShowMetrics; }
      set
      {
        // Skipping an unchanged value avoids restyling the whole graph for nothing.
        if (myShowMetrics == value) return;

        myShowMetrics = value;
        RefreshStyles();
      }
    }

    protected override INodeStyle GetHighlightedStyle(INode node)
    {
      // Only New and Removed project model elements get their own highlight. Every other kind, and
      // any other tag, falls back to the base style.
      var tag = node.Tag as IProjectModelGraphElement;
      if (tag != null)
      {
        if (tag.Kind == ElementKind.New)
          return HighlightedNewNodeStyle;

        if (tag.Kind == ElementKind.Removed)
          return HighlightedRemovedNodeStyle;
      }

      return base.GetHighlightedStyle(node);
    }

    protected override void ShowCustom()
    {
      // One label parameter, with rotation and snapping turned off, is shared by all weight
      // labels.
      var horizontalSliderModel = new RotatedSliderEdgeLabelModel
        {SideOfEdge = 10.0, SnapOrientation = false, Rotation = 0.0}.Create(1, 0.5);
      foreach (var edge in GraphControl.Graph.Edges)
      {
        var reference = edge.Tag as IArchitectureModuleToModuleReference;
        // Only positive weights get a label, so zero and negative weights show no number. The
        // label text uses the invariant culture, and the reference itself is the label's tag.
        if ((reference != null) && (reference.Weight > 0) && GraphControl.Graph.Contains(edge))
          GraphControl.Graph.AddLabel(edge, horizontalSliderModel, ReferencesWeightStyle,
            reference.Weight.ToString(System.Globalization.CultureInfo.InvariantCulture), reference);
      }
    }
    

    protected override IEdge CreateEdge(IDiagramGraphEdge edge)
    {
      // Path edges are left out, and null is returned instead of an edge, unless ShowPathes is on.
      var yEdgeDescriptor = edge as ModulesPathEdge;
      if (yEdgeDescriptor != null && !ArchitectureViewModelGraph.ShowPathes)
      {
        return null;
      }

      return base.CreateEdge(edge);
    }

    protected override IEdgeStyle GetEdgeStyle(IDiagramGraphEdge e, IEdge yEdge)
    {
      // The checks run in a fixed order: path, kind (only with ShowAdvanced), output assembly,
      // then weight. For example, a new edge with weight 50 gets NewEdgesStyle when ShowAdvanced
      // is on. With ShowAdvanced off and metrics on, it gets a width-5 weighted style.
      if (e is ModulesPathEdge)
        return PathEdgesStyle;

      var pmEdge = e as IProjectModelEdge;
      // Every non-path edge must be a project model edge.
      Assertion.AssertNotNull(pmEdge, "edge");
      if ((pmEdge.Kind == ElementKind.New) && ArchitectureViewModelGraph.ShowAdvanced)
        return NewEdgesStyle;
      if ((pmEdge.Kind == ElementKind.Removed) && ArchitectureViewModelGraph.ShowAdvanced)
        return RemovedEdgesStyle;

      if (pmEdge.Type == DependencyType.OutputAssemblyReference)
        return OutputEdgeStyle;

      var refer = e as IArchitectureModuleToModuleReference;
      // Weighted styles need myDefaultWeightedEdgeColor, which InitializeEdgeStyle has to set
      // first. A negative weight falls through to the base style.
      if ((refer != null) && myShowMetrics)
      {
        if (refer.Weight == 0)
          return UnusedEdgeStyle;
        if (refer.Weight > 0)
        {
          var width = GetWidthByWeight(refer.Weight);
          IEdgeStyle result = GetWeightStyle(width, myDefaultWeightedEdgeColor);
          return result;
        }
      }

      return base.GetEdgeStyle((IDiagramGraphEdge)pmEdge, yEdge);
    }

    protected override string GetNonGroupNodeName(IDiagramGraphElement n)
    {
      var pmNode = n as IProjectModelNode;
      Assertion.AssertNotNull(pmNode, "node");

      // Marks the diff in the text itself: a new node "Core" becomes "+ Core", and a removed one
      // becomes "× Core".
      var name = base.GetNonGroupNodeName(pmNode);
      if (pmNode.Kind == ElementKind.New)
        name = string.Format("+ {0}", name);
      if (pmNode.Kind == ElementKind.Removed)
        name = string.Format("× {0}", name);
      return name;
    }

    protected override ILabelStyle GetNodeLabelStyle(IDiagramGraphElement node, ILabel label)
    {
      var pmNode = node as IProjectModelNode;
      Assertion.AssertNotNull(pmNode, "pmNode");
      // Unlike node and edge styles, label styles follow the kind even when ShowAdvanced is off.
      if (pmNode.Kind == ElementKind.New)
        return NewNodeLabelStyle;
      if (pmNode.Kind == ElementKind.Removed)
        return RemovedNodeLabelStyle;

      return base.GetNodeLabelStyle(node, label);
    }

    protected override INodeStyle GetNodeStyle(IDiagramGraphElement diagramNode, INode yNode)
    {
      var groupNode = diagramNode as IDiagramGroupNode;
      if (groupNode != null)
      {
        // Group colours depend on the group's level relative to GroupingDepth, so the same level
        // can look different under another grouping depth.
        var backgroundColour = GetLevelBackgroundColor(groupNode.Level, ArchitectureViewModelGraph.GroupingDepth);
        var borderColour = GetLevelBorderColor(groupNode.Level, ArchitectureViewModelGraph.GroupingDepth);
        var nodeStyle = new ShapeNodeStyle(ShapeNodeShape.Rectangle, new Pen(new SolidColorBrush(borderColour), 1), new SolidColorBrush(backgroundColour));
        // The decorator adds the collapse button and wide insets around the group's content.
        var result = new CollapsibleNodeStyleDecorator(nodeStyle)
          {
            Insets = new yWorks.Canvas.Geometry.Structs.InsetsD(50, 90, 50, 50),
            ButtonStyle = myToggleButtonStyle,
          };
        return result;
      }

      var architectureNode = diagramNode as IProjectModelNode;
      Assertion.AssertNotNull(architectureNode, "architectureNode");
      // New and removed kinds are only shown with ShowAdvanced. An invalid node still gets
      // RemovedNodesStyle when ShowAdvanced is off, whatever its kind.
      if ((architectureNode.Kind == ElementKind.New) && ArchitectureViewModelGraph.ShowAdvanced)
        return NewNodesStyle;
      if ((architectureNode.Kind == ElementKind.Removed) && ArchitectureViewModelGraph.ShowAdvanced)
        return RemovedNodesStyle;
      if (!architectureNode.IsValid)
        return RemovedNodesStyle;

      return RegularItemNodeStyle;
    }

    protected override Color GetLevelBorderColor(int level, int maxLevel)
    {
      // distance counts from the deepest level. With maxLevel 3, level 3 gives 1 and level 1 gives
      // 3. A distance above 5, or zero or less, uses the default case.
      var distance = maxLevel - level + 1;
      if (IsDarkTheme)
      {
        switch (distance)
        {
          case 1:
            return Color.FromRgb(0, 0, 0);
          case 2:
            return Color.FromRgb(0, 0, 0);
          case 3:
            return Color.FromRgb(0, 0, 0);
          case 4:
            return Color.FromRgb(12, 12, 12);
          case 5:
            return Color.FromRgb(25, 25, 25);
          default:
            return Color.FromRgb(25, 25, 25);
        }
      }
      // Light theme: distances 1 and 2 get white borders, and greater distances get darker greys.
      switch (distance)
      {
        case 1:
          return Color.FromRgb(255, 255, 255);
        case 2:
          return Color.FromRgb(255, 255, 255);
        case 3:
          return Color.FromRgb(242, 242, 242);
        case 4:
          return Color.FromRgb(230, 230, 230);
        case 5:
          return Color.FromRgb(217, 217, 217);
        default:
          return Color.FromRgb(230, 230, 230);
      }
    }

    protected override Color GetLevelBackgroundColor(int level, int maxLevel)
    {
      // Same distance as for borders. In the light theme, backgrounds darken from 242 to 191 as
      // distance grows. In the dark theme, they lighten from black to 50.
      var distance = maxLevel - level + 1;
      if (IsDarkTheme)
      {
        switch (distance)
        {
          case 1:
            return Color.FromRgb(0, 0, 0);
          case 2:
            return Color.FromRgb(12, 12, 12);
          case 3:
            return Color.FromRgb(26, 26, 26);
          case 4:
            return Color.FromRgb(37, 37, 37);
          case 5:
            return Color.FromRgb(50, 50, 50);
          default:
            return Color.FromRgb(50, 50, 50);
        }
      }
      switch (distance)
      {
        case 1:
          return Color.FromRgb(242, 242, 242);
        case 2:
          return Color.FromRgb(230, 230, 230);
        case 3:
          return Color.FromRgb(217, 217, 217);
        case 4:
          return Color.FromRgb(204, 204, 204);
        case 5:
          return Color.FromRgb(191, 191, 191);
        default:
          return Color.FromRgb(191, 191, 191);
      }
    }

    public IArcitectureViewGraph ArchitectureViewModelGraph
    {
      // The cast yields null if the view model graph is of another type. The constructor receives
      // an IArcitectureViewGraph.
      get { return ViewModelGraph as IArcitectureViewGraph; }
    }

    public void UpdateYFilesGraph(GraphDiff graphDiff, bool showCodeMetrics)
    {
      // The flag is set directly, without RefreshStyles, so that the update that follows already
      // styles edges with the new setting.
      myShowMetrics = showCodeMetrics;
      UpdateYFilesGraph(graphDiff);
    }

    protected override void QueryItemToolTip(object sender,
                                             QueryItemToolTipEventArgs<IModelItem> eventArgs)
    {
      // A tooltip already supplied elsewhere is kept.
      if (eventArgs.Handled)
        return;

      var textBuilder = new System.Text.StringBuilder();
      var edge = eventArgs.Item as IEdge;
      if (edge != null)
      {
        var architectureEdgeDescriptor = edge.Tag as IArchitectureModuleToModuleReference;
        if (architectureEdgeDescriptor != null)
        {
          // A reference with no target is shown as unresolved, and its source name is not read.
          if (architectureEdgeDescriptor.Target == null)
            textBuilder.Append("Unresolved reference");
          else
          {
            var sourceElementName = architectureEdgeDescriptor.Source.Name;
            var targetElementName = architectureEdgeDescriptor.Target.Name;
            textBuilder.Append(string.Format("{0} -> {1}", sourceElementName, targetElementName));
          }

          if (architectureEdgeDescriptor.Type == DependencyType.OutputAssemblyReference)
          {
            textBuilder.Append("\n");
            textBuilder.Append("Reference to output assembly");
          }
          
          // A weight of -1 gets no second line. For example, weight 12 gives "A -> B", a new line,
          // then "12 usages".
          if (architectureEdgeDescriptor.Weight != -1)
            textBuilder.Append("\n");

          if (architectureEdgeDescriptor.Weight > 0)
            textBuilder.Append(string.Format("{0} usages", architectureEdgeDescriptor.Weight));
          else if (architectureEdgeDescriptor.Weight == 0)
            textBuilder.Append("This reference has no compile-time usages");


          // Only edges tagged with a module reference are marked handled. Other items are left to
          // other handlers.
          eventArgs.ToolTip = textBuilder.ToString();
          eventArgs.Handled = true;
        }
      }
    }

    protected override void InitializeEdgeStyle()
    {
      base.InitializeEdgeStyle();

      // The dimmed and default weighted brushes are chosen per theme. In the light theme, the
      // dimmed colour is a paler shade of the default one.
      myDimmedWeightedEdgeColor = !IsDarkTheme ? new SolidColorBrush(Color.FromRgb(112, 158, 199)) : new SolidColorBrush(Color.FromRgb(50, 116, 175));
      myDefaultWeightedEdgeColor = !IsDarkTheme ? new SolidColorBrush(Color.FromRgb(50, 116, 175)) : new SolidColorBrush(Color.FromRgb(91, 144, 191));

      // Only the family name is taken from the System.Drawing font. The WPF label is drawn at size
      // 35 in the default weighted colour.
      ReferencesWeightStyle = new SimpleLabelStyle(
        new Typeface(new Font(System.Drawing.FontFamily.GenericSansSerif, 35, FontStyle.Bold).Name), 35,
        myDefaultWeightedEdgeColor);
    }

    protected override void InitializeItemNodesStyle()
    {
      base.InitializeItemNodesStyle();

      // Fill and frame use the same colour, so new and removed highlights read as solid blocks.
      var newNodeFillColour = !IsDarkTheme ? new SolidColorBrush(Color.FromRgb(113, 147, 113)) : new SolidColorBrush(Color.FromRgb(93, 132, 93));
      var newNodeFrameColour = !IsDarkTheme ? new SolidColorBrush(Color.FromRgb(113, 147, 113)) : new SolidColorBrush(Color.FromRgb(93, 132, 93));
      HighlightedNewNodeStyle = new ShapeNodeStyle(ShapeNodeShape.RoundRectangle, new Pen(newNodeFrameColour, 5),
        newNodeFillColour);

      var toRemoveNodeFillColour = !IsDarkTheme ? new SolidColorBrush(Color.FromRgb(183, 135, 135)) : new SolidColorBrush(Color.FromRgb(173, 118, 118));
      var toRemoveNodeFrameColour = !IsDarkTheme ? new SolidColorBrush(Color.FromRgb(183, 135, 135)) : new SolidColorBrush(Color.FromRgb(173, 118, 118));
      HighlightedRemovedNodeStyle = new ShapeNodeStyle(ShapeNodeShape.RoundRectangle,
        new Pen(toRemoveNodeFrameColour, 5), toRemoveNodeFillColour);

      var processingFrameColour = !IsDarkTheme ? new SolidColorBrush(Color.FromRgb(142, 161, 168)) : new SolidColorBrush(Color.FromRgb(96, 110, 115));
      var processingFillColour = !IsDarkTheme ? new SolidColorBrush(Color.FromRgb(175, 189, 193)) : new SolidColorBrush(Color.FromRgb(62, 79, 85));
      var processingStyle = new ShapeNodeStyle(ShapeNodeShape.RoundRectangle,
        new Pen(processingFrameColour, 5), processingFillColour);
      // Nodes still being processed get a shadow around their rounded style.
      ProcessingProjectStyle = new ShadowNodeStyleDecorator(processingStyle);
    }

    protected override void InitializeInputMode()
    {
      // The double-click handler is attached before the base input mode is initialized.
      myInputMode.ItemDoubleClicked += OnItemDoubleClicked;
      base.InitializeInputMode();
    }

    private void OnItemDoubleClicked(object sender, ItemClickedEventArgs<IModelItem> e)
    {
      var node = e.Item as INode;
      // Only nodes react to a double-click. Edges and labels are ignored.
      if (node == null)
        return;

      if (mySolution == null)
        return;

      // The navigation runs now or is queued until a read lock is available, and only while
      // Lifetime lasts. The tag is checked inside the callback.
      Shell.Instance.Locks.ExecuteOrQueueReadLockEx(Lifetime, "show in solution explorer", () =>
      {
        var tagElement = node.Tag as IProjectModelGraphElement;
        if (tagElement == null) 
          return;

        tagElement.GetProjectModelElement(mySolution).Navigate(myMainWindowPopupWindowContext.Source, true);
      });
    }

    protected override void FadeNode(INode node)
    {
      var pmNode = node.Tag as IProjectModelNode;
      if (pmNode == null)
        return;

      // Faded styles keep the new, removed and regular distinction, and each label of the node is
      // faded to match.
      if (pmNode.Kind == ElementKind.New)
        GraphControl.Graph.SetStyle(node, FadedNewNodeStyle);
      else if (pmNode.Kind == ElementKind.Removed)
        GraphControl.Graph.SetStyle(node, FadedRemovedNodeStyle);
      else
        GraphControl.Graph.SetStyle(node, FadedNodeStyle);

      foreach (var label in node.Labels)
      {
        if (pmNode.Kind == ElementKind.New)
          GraphControl.Graph.SetStyle(label, FadedNewNodeLabelStyle);
        else if (pmNode.Kind == ElementKind.Removed)
          GraphControl.Graph.SetStyle(label, FadedRemovedNodeLabelStyle);
        else
          GraphControl.Graph.SetStyle(label, FadedNodeLabelStyle);
      }
    }

    protected override void FadeEdge(IEdge edge)
    {
      var pathEdgeDescriptor = edge.Tag as ModulesPathEdge;
      // A path edge gets the faded path style. If its tag is also a project model edge, the steps
      // below can replace that style.
      if (pathEdgeDescriptor != null)
        GraphControl.Graph.SetStyle(edge, FadedPathStyle);

      var pmEdge = edge.Tag as IProjectModelEdge;
      if (pmEdge == null)
        return;

      // A removed edge always fades to the plain faded style, whatever its weight.
      if (pmEdge.Kind == ElementKind.Removed)
      {
        GraphControl.Graph.SetStyle(edge, FadedEdgesStyle);
        return;
      }

      var refer = pmEdge as IArchitectureModuleToModuleReference;
      // With metrics on, a weighted edge keeps its width but uses the dimmed brush. A negative
      // weight leaves the edge's current style in place.
      if ((refer != null) && myShowMetrics)
      {
        if (refer.Weight == 0)
        {
          GraphControl.Graph.SetStyle(edge, UnusedFadedEdgeStyle);
          return;
        }
        if (refer.Weight > 0)
        {
          var width = GetWidthByWeight(refer.Weight);
          var result = GetWeightStyle(width, myDimmedWeightedEdgeColor);
          GraphControl.Graph.SetStyle(edge, result);
          return;
        }
      }
      else
      {
        if (pmEdge.Type == DependencyType.OutputAssemblyReference)
          GraphControl.Graph.SetStyle(edge, FadedOutputEdgeStyle);
        else
          GraphControl.Graph.SetStyle(edge, FadedEdgesStyle);
      }
    }

    protected override string GetContextActionMenu()
    {
      // Name of the context menu this graph shows.
      return "GraphContextMenu";
    }

    /// <summary>
    /// Weight buckets map to pen widths: under 10 gives 2, 10–99 gives 5, 100–999 gives 8, and 1000
    /// or more gives 11. For example, 250 gives 8.
    /// </summary>
    internal static int GetWidthByWeight(int weight)
    {
      if (weight < 10)
        return 2;
      if (weight >= 10 && weight < 100)
        return 5;
      if (weight >= 100 && weight < 1000)
        return 8;
      if (weight >= 1000)
        return 11;

      return 2;
    }

    internal static IEdgeStyle GetWeightStyle(int width, Brush defaultWeightedEdgeColor)
    {
      var edgeStyle = new PolylineEdgeStyle(new Pen(defaultWeightedEdgeColor, width));
      // width/4 is integer division. Width 2 gives 0, raised to 1, and width 11 gives 2. This gap
      // is the last argument of the diamond arrow.
      double gap = System.Math.Max(width/4, 1);
      edgeStyle.TargetArrow = DefaultArrow.Create(ArrowType.Diamond, new Pen(defaultWeightedEdgeColor, 3),
        defaultWeightedEdgeColor, 1, gap);
      return edgeStyle;
    }
  }
}
