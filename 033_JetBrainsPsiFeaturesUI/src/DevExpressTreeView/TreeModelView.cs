/*
 * An abstract WinForms tree control, built on a DevExpress tree list, that shows a TreeModel and
 * keeps a two-way map between its own view nodes and the model's nodes. When the model raises
 * Updating, the view state is saved. On Updated, the roots are rebuilt and then either the saved
 * state is restored or the controller's default nodes are selected. Children below the roots are
 * created lazily, when a node expands or when EnsureModelToView needs the chain down to a node.
 * Each cell value is measured and drawn by an ICellRenderer chosen by the value's type, or by a
 * custom presenter chosen by the model node's data type, and per-node highlighters adjust the
 * render parameters. A quick search box either jumps between matching nodes or, in filter mode,
 * hides nodes through a visibility table; batches of changes are wrapped in nested
 * StartUpdate/StopUpdate calls that suppress selection events, focus events and painting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Handler;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.ViewInfo;
using JetBrains.Annotations;
using JetBrains.Application.DataContext;
using JetBrains.Application.Icons;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.ActionsRevised.Handlers;
using JetBrains.Application.UI.BindableLinq.Interfaces;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls;
using JetBrains.Application.UI.Controls.TreeView;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.CrossFramework;
using JetBrains.Application.UI.DataContext;
using JetBrains.Application.UI.Icons.Animation;
using JetBrains.Application.UI.Icons.CrispLoader;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.Tooltips;
using JetBrains.Application.UI.TreeModels;
using JetBrains.DataFlow;
using JetBrains.Interop.WinApi;
using JetBrains.UI;
using JetBrains.UI.Extensions;
using JetBrains.UI.Icons;
using JetBrains.UI.RichText;
using JetBrains.UI.SrcView.Tooltips;
using JetBrains.Util;
using JetBrains.Util.Interop;
using JetBrains.Util.Logging;
using JetBrains.Util.dataStructures;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Timer = System.Windows.Forms.Timer;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  /// <summary>
  /// Derived classes must fill cell values through InitializeCells and UpdateNodeCells. They may
  /// also override Initialize, which the base constructor calls, so fields that a derived
  /// constructor assigns are not yet set when it runs.
  /// </summary>
  [DesignTimeVisible(false)]
  [ToolboxItem(false)]
  public abstract class TreeModelView : SafeTreeList, IDataRuleProvider, ITooltipProvider
  {
    public new const BorderStyles NoBorder = BorderStyles.NoBorder;
    private static readonly Padding ourRowMargin = new Padding(1);
    /// <summary>
    /// Extra pixels that CalculateNodeHeight adds to every measured row height, after the
    /// MinimumRowHeight floor has been applied.
    /// </summary>
    private static readonly int GapBetweenRows = 2;
    public delegate void TreeViewNavigateEventHandler(object sender, TreeModelViewNavigateEventArgs e);

    public delegate void TreeViewNodeEventHandler(object sender, TreeModelViewNodeEventArgs e);

    /// <summary>
    /// Cell renderers are registered against a type, including interfaces such as IPresentableItem,
    /// and looked up by the runtime type of a cell value. When the lookup yields null, the cell
    /// falls back to default drawing or is skipped when measuring.
    /// </summary>
    private readonly JetBrains.Util.TypeHierarchyMap<ICellRenderer> myCellRenderers = new TypeHierarchyMapCached<ICellRenderer>();
    /// <summary>
    /// Presenters are looked up by the type of the model node's DataValue. When one is found, it
    /// replaces the renderers for row height and width measurement and draws the first visible
    /// column itself.
    /// </summary>
    private readonly JetBrains.Util.TypeHierarchyMap<ICustomModelNodePresenter> myCustomPresenters = new TypeHierarchyMapCached<ICustomModelNodePresenter>();
    /// <summary>
    /// Highlighters of each view node are applied in turn to the render parameters in
    /// GetRenderParams. SweepDeadNode drops the list when the node goes away.
    /// </summary>
    private readonly OneToListMap<TreeModelViewNode, ITreeModelViewHighlighter> myHighlighters = new OneToListMap<TreeModelViewNode, ITreeModelViewHighlighter>();
    /// <summary>
    /// Filter or visibility state per model node. When VisibilityCheckRequired is true it holds an
    /// entry for every model node, because BuildModelNodesVisibility walks the whole model;
    /// otherwise it is left empty.
    /// </summary>
    private readonly Dictionary<TreeModelNode, TreeModelNodeVisibility> myModelNodeVisibilities = new Dictionary<TreeModelNode, TreeModelNodeVisibility>();
    /// <summary>
    /// One RenderParams instance is shared by every GetRenderParams call, so a returned object is
    /// only valid until the next call.
    /// </summary>
    private readonly RenderParams myParams = new RenderParams();
    /// <summary>
    /// Holds only view nodes that currently exist. CreateNode adds a pair and SweepDeadNode removes
    /// it, so ModelToView returns null for model nodes whose parents were never expanded.
    /// </summary>
    private readonly BidirectionalMap<TreeModelViewNode, TreeModelNode> myViewModelMap = new BidirectionalMap<TreeModelViewNode, TreeModelNode>();
    [CanBeNull] private ITreeViewColumnHeaderRenderer myColumnHeaderRenderer;
    [CanBeNull] private Timer myAnimationTimer;
    [CanBeNull] private Timer myQuickSearchTimer;
    /// <summary>
    /// Union of the focused row's text bounds gathered during cell drawing. OnPaint resets it to
    /// empty before each paint and draws it afterwards.
    /// </summary>
    private Rectangle myDrawFocusRectangle;
    /// <summary>
    /// Non-null only while quick search filter mode is active. IsModelNodeVisible compares model
    /// nodes against this text.
    /// </summary>
    private string myFilterText;
    private bool myFullRowSelect;
    private int myMinimumRowHeight;
    [CanBeNull] private TreeModel myModel;
    private bool myNavigateOnClick;
    [CanBeNull] private QuickSearchBox myQuickSearchBox;
    private ITreeViewController myController;
    private bool myRemoveOnCollapse;
    /// <summary>
    /// Set by SaveState when the model starts updating and cleared by RestoreState. While it is
    /// set, InitializeNode skips the controller's initial expansion so the restored state decides.
    /// </summary>
    private TreeModelViewState mySavedState;
    /// <summary>
    /// Nesting depth of StartUpdate/StopUpdate. Only the outermost pair suspends and resumes the
    /// underlying control.
    /// </summary>
    private int myUpdateCount;
    /// <summary>
    /// Nodes whose cells show animated icons. The animation timer exists only while this set is
    /// non-empty.
    /// </summary>
    private readonly JetHashSet<TreeModelViewNode> myAnimations = new JetHashSet<TreeModelViewNode>();
    /// <summary>
    /// Set by OnKeyDown when the key was handled, so that the KeyPress that follows is swallowed by
    /// OnKeyPress instead of reaching the quick search box.
    /// </summary>
    private bool myKeyHandled;
    /// <summary>
    /// Drag threshold area around the left-button press point. A drag starts only once the mouse
    /// leaves it, and it is null when no drag is pending.
    /// </summary>
    private Rectangle? myDragRectangle;
    /// <summary>
    /// Row under the pointer and the zone within it (before, into, after), computed by
    /// CalculateZone during drag-over. OnPaintDragDrop uses them for feedback and OnDragDrop passes
    /// them to the controller.
    /// </summary>
    private TreeModelViewNode myDragAnchor;
    private RelativeLocation myDragLocation;
    /// <summary>
    /// Stays false until the first rebuild, so the first Updating notification does not try to save
    /// a state that does not exist yet.
    /// </summary>
    private bool myViewBuilt;
    private readonly ITooltipManager myTooltipManager;
    /// <summary>
    /// Depth used by ExpandAll(node) and by the numeric-keypad multiply key. Level one expands only
    /// the node itself.
    /// </summary>
    private int myDefaultExpandLevels = 10;
    private readonly IList<IDataRule> myDataRules;
    /// <summary>
    /// Terminated first in Dispose, which ends everything bound to this lifetime before the base
    /// control is disposed.
    /// </summary>
    private readonly LifetimeDefinition myDisposables = DataFlow.Lifetimes.Define(EternalLifetime.Instance);
    private TreeModelViewColorScheme myColorScheme;
    private readonly IWindowsHookManager myWindowsHookManager;
    private readonly IActionManager myActionManager;

    /// <summary>
    /// Registers renderers for presentable items, rich text and their block forms, sets the default
    /// column header renderer and configures the control from the controller. It then installs a
    /// data rule for popup window context and repaints whenever the icon theme changes, for as long
    /// as the control's window lives.
    /// </summary>
    protected TreeModelView([NotNull] ITreeViewController controller, [NotNull] IUIApplication environment,
      ITooltipManager tooltipManager, IWindowsHookManager windowsHookManager, IActionManager actionManager)
      : base(environment)
    {
      // Checked before anything else because InitializeComponent reads many options (drag-drop,
      // multi-select, root lines, quick search) from the controller.
      if (controller == null)
        throw new ArgumentNullException("controller");
      myTooltipManager = tooltipManager;
      myWindowsHookManager = windowsHookManager;
      myActionManager = actionManager;
      myController = controller;
      RegisterRenderer(typeof(IPresentableItem), new CellRendererPresentableItem(Environment));
      RegisterRenderer(typeof(PresentableItemBlock), new CellRendererPresentableItemBlock(Environment));
      RegisterRenderer(typeof(RichText), new CellRendererRichText());
      RegisterRenderer(typeof(RichTextBlock), new CellRendererRichTextBlock());
      ColumnHeaderRenderer = new TreeViewColumnHeaderRenderer();
      InitializeComponent();

      // The popup context rule anchors popups to the node under the screen point carried in the
      // data context. When no point is given, or the point misses every node, it anchors to the
      // whole control.
      myDataRules = DataRules.AddRule<PopupWindowContextSource>("ContextInTreeModelView", UIDataConstants.PopupWindowContextSource,
        ctx =>
        {
          var point = ctx.GetData(ApplicationDataConstants.ScreenPoint);
          if (point == null) return GetWindowContext();
          // The screen point is converted to WinForms coordinates and then to client coordinates
          // before hit-testing rows.
          var hitInfo = CalcHitInfo(PointToClient(point.Value.ToWinFormsPoint96()));
          if (hitInfo.Node != null) 
            return GetWindowContext((TreeModelViewNode)hitInfo.Node);
          return GetWindowContext();
        });

      ((IUIApplicationSimple) Environment).Theming.CurrentIconTheme.Change.Advise_NoAcknowledgement(this.DefineWinFormsLifetime(), () => Invalidate());
    }

    /// <summary>
    /// Assigning Model after full construction runs the first Updating/Updated pair, which builds
    /// the roots.
    /// </summary>
    protected TreeModelView([NotNull] TreeModel model, [NotNull] ITreeViewController controller,
      [NotNull] IUIApplication environment, ITooltipManager tooltipManager,
      IWindowsHookManager windowsHookManager, IActionManager actionManager)
      : this(controller, environment, tooltipManager, windowsHookManager, actionManager)
    {
      Model = model;
    }

    #region Public properties

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public TreeModel Model
    {
      get { return myModel; }
      set
      {
        // Assigning the same model again does nothing, so no rebuild and no state save happen.
        if (myModel == value)
          return;

        // Updating is simulated before the swap, so the state of the current view is saved (when
        // the view was built). RebuildView then restores that state onto the new model's nodes.
        HandleModelUpdating(this, EventArgs.Empty);
        if (myModel != null)
        {
          myModel.Updating -= HandleModelUpdating;
          myModel.Updated -= HandleModelUpdated;
        }
        myModel = value;
        if (myModel != null)
        {
          myModel.Updating += HandleModelUpdating;
          myModel.Updated += HandleModelUpdated;
        }
        // The rebuild runs even for a null model; BuildRoots then just clears every node.
        HandleModelUpdated(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Setting a scheme subscribes to its Changed event and applies it at once. Setting null only
    /// unsubscribes, and the appearance keeps the colors last applied.
    /// </summary>
    public TreeModelViewColorScheme ColorScheme
    {
      get { return myColorScheme; }
      set
      {
        if (myColorScheme == value) return;
        if (myColorScheme != null)
        {
          myColorScheme.Changed -= OnColorSchemeChanged;
          myColorScheme = null;
        }

        myColorScheme = value;

        if (myColorScheme != null)
        {
          myColorScheme.Changed += OnColorSchemeChanged;
          ApplyColorScheme();
        }
      }
    }

    private void OnColorSchemeChanged(object sender, EventArgs e)
    {
      ApplyColorScheme();
    }

    /// <summary>
    /// Floor for each row's content height before GapBetweenRows is added. Zero means the measured
    /// height is used.
    /// </summary>
    [DefaultValue(0)]
    public int MinimumRowHeight
    {
      get { return myMinimumRowHeight; }
      set { myMinimumRowHeight = value; }
    }

    /// <summary>
    /// When true, collapsing a node sweeps and deletes its child view nodes; BuildNodeChildren
    /// recreates them on the next expand.
    /// </summary>
    [DefaultValue(false)]
    public bool RemoveOnCollapse
    {
      get { return myRemoveOnCollapse; }
      set { myRemoveOnCollapse = value; }
    }

    /// <summary>
    /// When true, a click raises Navigate without transferring focus; HandleClick reports the
    /// event's Handled value back to OnClick.
    /// </summary>
    public bool NavigateOnClick
    {
      get { return myNavigateOnClick; }
      set { myNavigateOnClick = value; }
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public TypeHierarchyMap<ICustomModelNodePresenter> CustomPresenters
    {
      get { return myCustomPresenters; }
    }

    [CanBeNull]
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public new TreeModelViewNode FocusedNode
    {
      get { return (TreeModelViewNode) base.FocusedNode; }
      set
      {
        BeginUpdate();
        base.FocusedNode = value;
        Selection.Clear();
        var node = base.FocusedNode;
        if (node != null)
          Selection.Add(node);
        EndUpdate();
      }
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public TreeModelNode ModelFocusedNode
    {
      get
      {
        var node = FocusedNode;
        if (node == null)
          return null;
        return node.ToModel();
      }
      set
      {
        if (value == null)
          FocusedNode = null;
        else
          FocusedNode = EnsureModelToView(value);
      }
    }

    public int DefaultExpandLevels
    {
      get { return myDefaultExpandLevels; }
      set { myDefaultExpandLevels = value; }
    }

    /// <summary>
    /// Controller-chosen nodes: the first one is focused, and then the selection is replaced by all
    /// of them. A null result leaves focus and selection untouched.
    /// </summary>
    public void SelectDefaultNodes()
    {
      var nodes = myController.GetDefaultNodes(myModel);
      if (nodes == null)
        return;
      ModelFocusedNode = nodes.FirstOrDefault();
      Selection.Clear();
      // EnsureModelToView builds the chain of parents down to each default node, so nodes deep in
      // unexpanded branches can still be selected.
      Selection.Add(nodes.Select(node => EnsureModelToView(node)));
      MakeNodeVisible(FocusedNode);
    }
    
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ICollection<TreeModelViewNode> ViewSelection
    {
      get
      {
        if (!OptionsSelection.MultiSelect)
          return new[] {FocusedNode};
        TreeListMultiSelection selection = Selection;
        if (selection.Count == 0)
          return EmptyList<TreeModelViewNode>.InstanceList;
        var result = new List<TreeModelViewNode>(selection.Count);
        foreach (TreeModelViewNode encodedNode in selection) 
          result.Add(encodedNode);
        return result;
      }
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ICollection<TreeModelNode> ModelSelection
    {
      get
      {
        if (!OptionsSelection.MultiSelect)
          return new[] { ModelFocusedNode };
        TreeListMultiSelection selection = Selection;
        if (selection.Count == 0) return EmptyList<TreeModelNode>.InstanceList;
        var result = new List<TreeModelNode>(selection.Count);
        foreach (TreeModelViewNode encodedNode in selection)
          result.Add(encodedNode.ToModel());
        return result;
      }
    }

    public bool MultiSelect
    {
      get { return OptionsSelection.MultiSelect; }
      set { OptionsSelection.MultiSelect = value; }
    }

    /// <summary>
    /// Read by TreeModelViewInfo when painting row indents. Changing it repaints the control.
    /// </summary>
    public bool FullRowSelect
    {
      get { return myFullRowSelect; }
      set
      {
        myFullRowSelect = value;
        Invalidate();
      }
    }

    public string FilterText
    {
      get { return myFilterText; }
    }

    /// <summary>
    /// Replacing the controller adds or removes the quick search box to match QuickSearchSupported.
    /// Options read from the controller at construction, such as drag-drop and multi-select, are
    /// not reapplied.
    /// </summary>
    public ITreeViewController Controller
    {
      get { return myController; }
      set
      {
        if (value == null)
          throw new ArgumentNullException("value");
        myController = value;
        if (myController.QuickSearchSupported && myQuickSearchBox == null)
        {
          CreateQuickSearchBox();
        }
        else if (!myController.QuickSearchSupported && myQuickSearchBox != null)
        {
          RemoveQuickSearchBox();
        }
      }
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public new ViewStyleHashtable Styles
    {
      get { return base.Styles; }
    }

    #endregion

    #region Public functions

    /// <summary>
    /// Returns the single popup-context rule created in the constructor.
    /// </summary>
    IEnumerable<IDataRule> IDataRuleProvider.GetDataRules()
    {
      return myDataRules;
    }

    /// <summary>
    /// Both overloads defer creating the window context until a lifetime is supplied. This overload
    /// anchors it to the given node, the other to the whole control.
    /// </summary>
    public PopupWindowContextSource GetWindowContext(TreeModelViewNode viewNode)
    {
      return new PopupWindowContextSource(lifetime => new TreeModelViewWindowContext(lifetime, this, viewNode, myActionManager, myWindowsHookManager, ((IUIApplicationSimple)Environment).Theming));
    }

    public PopupWindowContextSource GetWindowContext()
    {
      return new PopupWindowContextSource(lifetime => new TreeModelViewWindowContext(lifetime, this, myActionManager, myWindowsHookManager, ((IUIApplicationSimple)Environment).Theming));
    }

    #endregion Public functions

    #region Implementation of ITooltipProvider

    /// <summary>
    /// Hit-tests the point and asks the renderer of the hovered cell's value what lies under it. An
    /// image with tooltip text yields a plain text tooltip. Otherwise a painted copy of the cell
    /// content is returned, but only when the point is inside the renderer's tooltip rectangle and
    /// the content is cut off: bounds start left of zero, end past ClientWidth, or the tooltip is
    /// taller than the drawn bounds. Any other case yields null.
    /// </summary>
    ITooltipInfo ITooltipProvider.GetTooltip(Lifetime lifetime, Point point)
    {
      TreeListHitTest hitTest = ViewInfo.GetHitTest(point);
      if (hitTest.HitInfoType == HitInfoType.Cell)
      {
        var viewNode = hitTest.Node as TreeModelViewNode;
        if (viewNode == null)
          return null;
        object value = viewNode.GetCellValue((TreeModelViewColumn) hitTest.Column);
        ICellRenderer renderer = value == null ? null : myCellRenderers[value.GetType()];
        if (renderer == null)
          return null;
        RenderParams @params = GetRenderParams(viewNode);
        // The painted tooltip sits on the tooltip background rather than the row background, so
        // the renderer is told which color to expect.
        @params.ExpectedBackgroundColorHint = ColorScheme != null
          ? ColorScheme.TooltipBackground
          : Color.White;
        @params.ExpectedBackgroundColorHintMode = ExpectedBackgroundColorHintMode.Replace;
        Rectangle bounds;
        object hitObject;
        using (IGraphicsContainer container = GraphicsContainer.FromControl(this))
          hitObject = renderer.HitTest(container.Graphics, point, CustomCellBounds(hitTest.CellInfo), value,
            @params, out bounds);
        if (hitObject == null)
          return null;
        var hitImage = hitObject as PresentableItemImage;
        if (hitImage != null && !string.IsNullOrEmpty(hitImage.ToolTipText))
        {
          Logger.Assert(bounds.Contains(point), "Image point is out of hit rectangle");
          return new TooltipInfo(hitImage.ToolTipText, bounds);
        }
        Rectangle toolTipRectangle;
        using (IGraphicsContainer container = GraphicsContainer.FromControl(this))
          toolTipRectangle = renderer.GetToolTipRectangle(container.Graphics,
            CustomCellBounds(hitTest.CellInfo), value, @params);
        if (toolTipRectangle.Contains(point))
        {
          int visibleTop = 0;
          int visibleRight = ClientWidth;
          if (bounds.Left < visibleTop || bounds.Right > visibleRight || toolTipRectangle.Height > bounds.Height)
          {
            if (bounds.Right < visibleRight)
            {
              bounds.Width = bounds.Width + (visibleRight - bounds.Right);
            }
            IWindowlessControl dataPainter = renderer.GetToolTipPainter(value, @params);
            var info = new TooltipInfo(dataPainter, toolTipRectangle);
            // The tooltip manager's content margin is negated, which shifts the anchor rectangle
            // so the tooltip content lines up with the cell text. Without a tooltip manager the
            // offset is zero.
            var offset = myTooltipManager == null ? default(global::System.Windows.Vector) : (global::System.Windows.Vector) myTooltipManager.ContentMargin.ToAvalonSize(DpiResolution.NotSure); 
            offset.Negate();
            var layoutingRect = new TreeModelViewAnchoringRect(lifetime, this, viewNode, 
              (TreeModelViewColumn) hitTest.Column, ((IUIApplicationSimple)Environment).Theming)
              .ClientToScreen(lifetime, myWindowsHookManager).Transform(lifetime, offset);
            // Docks the tooltip after the anchor on both axes, with a fallback that places it
            // before horizontally when it does not fit.
            info.Layouter = new DockingLayouter(lifetime, layoutingRect, new[]
              {
                new Anchoring2D(Anchoring.After, Anchoring.After),
                new Anchoring2D(Anchoring.Before, Anchoring.After),
              });
            return info;
          }
        }
      }
      return null;
    }

    #endregion

    #region Overridables

    /// <summary>
    /// The lifetime is ended before base disposal. Handlers on the scheme and the model are
    /// detached only for explicit disposal, and so are the animation and quick search timers.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      myDisposables.Terminate();

      base.Dispose(disposing);
      if (disposing)
      {
        if (myColorScheme != null)
        {
          myColorScheme.Changed -= OnColorSchemeChanged;
        }

        if (myModel != null)
        {
          myModel.Updating -= HandleModelUpdating;
          myModel.Updated -= HandleModelUpdated;
        }
        if (myAnimationTimer != null)
          myAnimationTimer.Dispose();
        if (myQuickSearchTimer != null)
          myQuickSearchTimer.Dispose();
      }
    }

    /// <summary>
    /// Builds the view when the window handle first exists, skipping handle recreation and the
    /// designer. If the model is in the middle of an update, only the Updating half runs here, and
    /// the model's own Updated event later rebuilds the view.
    /// </summary>
    protected override void OnHandleCreated(EventArgs e)
    {
      try
      {
        if (!RecreatingHandle && !DesignMode && Model != null)
        {
          ExecuteWithGuard("OnHandleCreated", () =>
            {
              HandleModelUpdating(this, EventArgs.Empty);
              if (!Model.InUpdate)
                HandleModelUpdated(this, EventArgs.Empty);
            });
        }
      }
      catch (Exception exception)
      {
        // Failures while building roots are logged so that base handle creation still runs.
        Logger.LogException("Exception while build roots", exception);
      }
      base.OnHandleCreated(e);
    }

    public event TreeViewNavigateEventHandler Navigate;

    #endregion Overridables

    #region Initialization

    /// <summary>
    /// Sets fixed look and behavior options, reads the controller-dependent ones, creates the quick
    /// search box when supported, and calls Initialize for derived classes inside the
    /// BeginInit/EndInit pair.
    /// </summary>
    private void InitializeComponent()
    {
      BeginInit();

      // Basic appeariance
      BackColor = SystemColors.Window;
      ForeColor = SystemColors.WindowText;
      if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
        AllowDrop = myController.DragDropSupported;
      ApplyDefaultApperiance();
      OptionsSelection.EnableAppearanceFocusedCell = false;
      OptionsSelection.EnableAppearanceFocusedRow = true;
      OptionsSelection.MultiSelect = myController.SupportMultiSelection;
      OptionsSelection.UseIndicatorForSelection = false;        
      OptionsBehavior.Editable = false;
      OptionsBehavior.MoveOnEdit = true;
      OptionsBehavior.ExpandNodeOnDrag = true;
      OptionsBehavior.ShowToolTips = false;
      OptionsBehavior.ResizeNodes = true;
      OptionsBehavior.AutoSelectAllInEditor = true;
      OptionsBehavior.AutoChangeParent = true;
      OptionsBehavior.CloseEditorOnLostFocus = true;
      OptionsBehavior.SmartMouseHover = true;
      OptionsBehavior.AutoNodeHeight = false;
      OptionsBehavior.DragNodes = false;
      OptionsBehavior.AllowExpandOnDblClick = false;
      OptionsBehavior.KeepSelectedOnClick = false;
      OptionsView.AutoWidth = true;
      OptionsView.ShowButtons = true;
      OptionsView.ShowColumns = false;
      OptionsView.ShowIndicator = false;
      OptionsView.ShowIndentAsRowStyle = false;
      OptionsView.ShowHorzLines = false;
      OptionsView.ShowVertLines = false;
      OptionsView.ShowRoot = myController.RootNodesCollapsable;
      OptionsView.ShowFocusedFrame = false;
      OptionsView.EnableAppearanceEvenRow = false;
      OptionsView.EnableAppearanceOddRow = false;
      LookAndFeel.UseWindowsXPTheme = true;              

      if (myController.QuickSearchSupported)
      {
        CreateQuickSearchBox();
      }

      // Initialize derivates
      Initialize();

      EndInit();
    }

    /// <summary>
    /// The column header renderer is updated first, even for a null scheme. A null scheme restores
    /// system colors. Focused rows use the same active selection colors as selected rows.
    /// </summary>
    private void ApplyColorScheme()
    {
      if (myColumnHeaderRenderer != null)
      { 
        myColumnHeaderRenderer.ApplyColorScheme(myColorScheme);
      }

      if (myColorScheme == null)
      {
        ApplyDefaultApperiance();
        return;
      }

      Appearance.Empty.BackColor = myColorScheme.Background;
      Appearance.Empty.Options.UseBackColor = true;
       
      Appearance.Row.BackColor = myColorScheme.Background;
      Appearance.Row.ForeColor = myColorScheme.Foreground;
      Appearance.Row.Options.UseBackColor = true;
      Appearance.Row.Options.UseForeColor = true;
       
      Appearance.HideSelectionRow.BackColor = myColorScheme.SelectedInactiveItemBackground;
      Appearance.HideSelectionRow.ForeColor = myColorScheme.SelectedInactiveItemForeground;
      Appearance.HideSelectionRow.Options.UseBackColor = true;
      Appearance.HideSelectionRow.Options.UseForeColor = true;
       
      Appearance.SelectedRow.BackColor = myColorScheme.SelectedActiveItemBackground;
      Appearance.SelectedRow.ForeColor = myColorScheme.SelectedActiveItemForeground;
      Appearance.SelectedRow.Options.UseBackColor = true;
      Appearance.SelectedRow.Options.UseForeColor = true;
       
      Appearance.FocusedRow.BackColor = myColorScheme.SelectedActiveItemBackground;
      Appearance.FocusedRow.ForeColor = myColorScheme.SelectedActiveItemForeground;
      Appearance.FocusedRow.Options.UseBackColor = true;
      Appearance.FocusedRow.Options.UseForeColor = true;
    }

    /// <summary>
    /// System colors for the control: window colors for rows and empty space, control colors for a
    /// selection without focus, and highlight colors for the selection and the focused row.
    /// </summary>
    private void ApplyDefaultApperiance()
    {
      Appearance.Empty.BackColor = SystemColors.Window;
      Appearance.Empty.Options.UseBackColor = true;
       
      Appearance.Row.BackColor = SystemColors.Window;
      Appearance.Row.ForeColor = SystemColors.WindowText;
      Appearance.Row.Options.UseBackColor = true;
      Appearance.Row.Options.UseForeColor = true;
       
      Appearance.HideSelectionRow.BackColor = SystemColors.Control;
      Appearance.HideSelectionRow.ForeColor = SystemColors.ControlText;
      Appearance.HideSelectionRow.Options.UseBackColor = true;
      Appearance.HideSelectionRow.Options.UseForeColor = true;
       
      Appearance.SelectedRow.BackColor = SystemColors.Highlight;
      Appearance.SelectedRow.ForeColor = SystemColors.HighlightText;
      Appearance.SelectedRow.Options.UseBackColor = true;
      Appearance.SelectedRow.Options.UseForeColor = true;
       
      Appearance.FocusedRow.BackColor = SystemColors.Highlight;
      Appearance.FocusedRow.ForeColor = SystemColors.HighlightText;
      Appearance.FocusedRow.Options.UseBackColor = true;
      Appearance.FocusedRow.Options.UseForeColor = true;
    }

    /// <summary>
    /// Hook for derived classes, run during construction between BeginInit and EndInit.
    /// </summary>
    protected virtual void Initialize()
    {
    }

    #endregion Initialization

    #region Update methods

    public event EventHandler<EventArgs> UpdateStarted;

    protected virtual void OnUpdateStarted(EventArgs e)
    {
      if (UpdateStarted != null)
        UpdateStarted(this, e);
    }

    public event EventHandler<EventArgs> UpdateFinished;

    protected virtual void OnUpdateFinished(EventArgs e)
    {
      if (UpdateFinished != null)
        UpdateFinished(this, e);
    }

    /// <summary>
    /// True while any StartUpdate has no matching StopUpdate. While true, painting, selection
    /// change and focused node change notifications are suppressed.
    /// </summary>
    public bool Updating
    {
      get { return myUpdateCount > 0; }
    }

    /// <summary>
    /// Nested calls only count. For example two StartUpdate calls raise the counter to 2, and only
    /// the first suspends layout, begins the update and unbound load, and raises UpdateStarted.
    /// </summary>
    public void StartUpdate()
    {
      if (++myUpdateCount > 1)
        return;
      SuspendLayout();
      BeginUpdate();
      BeginUnboundLoad();
      OnUpdateStarted(EventArgs.Empty);
    }

    /// <summary>
    /// Undoes StartUpdate once the counter reaches zero. UpdateFinished is raised before the
    /// unbound load ends and layout resumes, so handlers still run inside the batch.
    /// </summary>
    public void StopUpdate()
    {
      if (--myUpdateCount > 0)
        return;
      OnUpdateFinished(EventArgs.Empty);
      EndUnboundLoad();
      EndUpdate();
      ResumeLayout(true);
    }

    protected virtual void OnModelUpdating(object sender, EventArgs e)
    {
      if (ModelUpdating != null)
        ModelUpdating(sender, e);
    }

    protected virtual void OnModelUpdated(object sender, EventArgs e)
    {
      if (ModelUpdated != null)
        ModelUpdated(sender, e);
    }

    /// <summary>
    /// Saves state only after a first build. OnModelUpdating is raised either way.
    /// </summary>
    protected virtual void HandleModelUpdating(object sender, EventArgs e)
    {
      if (myViewBuilt)
        SaveState();
      OnModelUpdating(sender, e);
    }

    protected virtual void HandleModelUpdated(object sender, EventArgs e)
    {
      RebuildView(sender, e);
    }

    /// <summary>
    /// Roots are rebuilt before the state is restored because the state is applied to the new view
    /// nodes. Without a saved state, the controller's default nodes are selected. The whole rebuild
    /// is one update batch.
    /// </summary>
    private void RebuildView(object sender, EventArgs e)
    {
      StartUpdate();
      try
      {
        BuildRoots();
        if (mySavedState == null)
          SelectDefaultNodes();
        else
          RestoreState();
        myViewBuilt = true;
        OnModelUpdated(sender, e);
      }
      finally
      {
        StopUpdate();
      }
    }

    public event EventHandler<EventArgs> ModelUpdated;

    public event EventHandler<EventArgs> ModelUpdating;

    #endregion Update methods

    #region CellEdit (Overridable methods)

    /// <summary>
    /// During an update batch the value is written straight into the node data, skipping the base
    /// editing path.
    /// </summary>
    protected override void OnSetValue(TreeListNode node, object columnID, object val)
    {
      if (Updating)
      {
        Data.SetValue(node.Id, columnID, val, false);
      }
      else
      {
        base.OnSetValue(node, columnID, val);
      }
    }

    #endregion CellEdit (Overridable methods)

    #region Nodes management

    /// <summary>
    /// Removes every existing view node and its mappings, resets column widths, recomputes
    /// visibility, then creates only the root view nodes; deeper levels wait for expansion.
    /// </summary>
    private void BuildRoots()
    {
      StartUpdate();
      try
      {
        // Sweeping must come before Nodes.Clear, because the sweep walks the old nodes to drop
        // their map entries, highlighters and animations.
        SweepNodesRecursive(Nodes);
        Selection.Clear();
        Nodes.Clear();

        SetupColumnWidth();

        if (myModel != null)
        {
          BuildModelNodesVisibility();
          IBindableView<TreeModelNode> roots = myModel.Roots;
          foreach (TreeModelNode node in roots)
          {
            CreateNode(node, null);
          }
        }          
        // A lone root that has children is opened at once when the controller asks to auto-expand
        // single children.
        if (Nodes.Count == 1 && myController.AutoExpandSingleChild && Nodes[0].HasChildren)
        {
          Nodes[0].Expanded = true;
        }
      } finally
      {
        StopUpdate();
      }
    }

    /// <summary>
    /// Every column starts at width 300 with no minimum. CreateNode may then raise the minimum per
    /// node through CalculateColumnsWidths.
    /// </summary>
    protected virtual void SetupColumnWidth()
    {
      foreach (TreeListColumn column in Columns)
      {
        column.MinWidth = 0;
        column.Width = 300;
      }
    }

    /// <summary>
    /// Visibility bookkeeping is needed when the controller hides nodes itself, or when quick
    /// search is supported and either a filter is active or a table from an earlier filter still
    /// exists.
    /// </summary>
    private bool VisibilityCheckRequired()
    {
      return myController.VisibilitySupported ||
        (myController.QuickSearchSupported && (myFilterText != null || myModelNodeVisibilities.Count > 0));
    }

    protected virtual void BuildModelNodesVisibility()
    {
      // The check is evaluated before the table is cleared. A table left from an earlier filter
      // therefore still forces one full rebuild, which marks every node visible again after the
      // filter is removed.
      bool checkRequired = VisibilityCheckRequired();
      myModelNodeVisibilities.Clear();
      if (checkRequired)
        BuildModelNodesVisibility(myModel.RootsUnsorted);
    }

    /// <summary>
    /// Fills the table for a subtree and returns how many nodes in it are visible, counting the
    /// nodes themselves and their descendants. For example, a hidden parent whose two children are
    /// one visible and one hidden stores VisibleDescendants 1 and contributes 1 to its own parent's
    /// count.
    /// </summary>
    private int BuildModelNodesVisibility(IEnumerable<TreeModelNode> nodes)
    {
      int count = 0;
      foreach (TreeModelNode node in nodes)
      {
        var visibility = new TreeModelNodeVisibility(IsModelNodeVisible(node));
        if (node.HasChildren)
          visibility.VisibleDescendants += BuildModelNodesVisibility(node.ChildrenUnsorted);
        count += visibility.VisibleDescendants + (visibility.Visible ? 1 : 0);
        myModelNodeVisibilities[node] = visibility;
      }
      return count;
    }

    /// <summary>
    /// Controller-hidden nodes are always invisible. Otherwise a node is visible when no filter is
    /// set, when quick search is unsupported, or when the controller reports a match for the filter
    /// text.
    /// </summary>
    protected virtual bool IsModelNodeVisible(TreeModelNode modelNode)
    {
      if (myController.VisibilitySupported && !myController.VisibilityState(modelNode))
        return false;
      return myFilterText == null || !myController.QuickSearchSupported ||
        myController.QuickSearchMatches(modelNode, myFilterText);
    }

    /// <summary>
    /// Creates the direct child view nodes if they do not exist yet. EnsureDescendants does the
    /// same recursively through the whole subtree.
    /// </summary>
    public void EnsureChildren(TreeModelViewNode viewNode)
    {
      BuildNodeChildren(viewNode);
    }

    public void EnsureDescendants(TreeModelViewNode viewNode)
    {
      BuildNodeChildren(viewNode);
      foreach (TreeModelViewNode node in viewNode.Nodes)
        EnsureDescendants(node);
    }

    /// <summary>
    /// Runs only for a node without child view nodes, so calling it again does nothing. When the
    /// model yields no children, the expansion sign is removed.
    /// </summary>
    private void BuildNodeChildren(TreeModelViewNode viewNode)
    {
      if (viewNode.Nodes.Count > 0)
        return;
      StartUpdate();
      try
      {
        TreeModelNode modelNode;
        if (myViewModelMap.TryGetRightByLeft(viewNode, out modelNode))
          foreach (TreeModelNode child in modelNode.Children)
            CreateNode(child, viewNode);
        if (viewNode.Nodes.Count == 0)
          viewNode.HasChildren = false;
      } finally
      {
        StopUpdate();
      }
    }

    /// <summary>
    /// Recursively makes sure every container above the target has its children built, top down, so
    /// the target's view node gets created. A root that is not mapped stays unmapped, because only
    /// BuildRoots creates roots.
    /// </summary>
    private void BuildNodeChain(TreeModelNode target)
    {
      if (myViewModelMap.ContainsRight(target))
        return;
      StartUpdate();
      try
      {
        TreeModelViewNode viewNode = null;
        TreeModelNode modelNode = myModel.GetNodeContainer(target);
        if (modelNode != null)
        {
          BuildNodeChain(modelNode);
          viewNode = ModelToView(modelNode);
        }
        if (viewNode == null)
          return;
        BuildNodeChildren(viewNode);
      } finally
      {
        StopUpdate();
      }
    }

    /// <summary>
    /// Both overrides hold back selection and focus notifications during update batches, so
    /// listeners do not see the intermediate states of a rebuild.
    /// </summary>
    protected override void OnSelectionChanged()
    {
      if (!Updating)
        base.OnSelectionChanged();
    }

    protected override void RaiseFocusedNodeChanged(TreeListNode oldNode, TreeListNode newNode)
    {
      if (!Updating)
        base.RaiseFocusedNodeChanged(oldNode, newNode);
    }

    /// <summary>
    /// Appends a view node, maps it to the model node, then sets its expansion sign, cells and
    /// presentation. The mapping is set first so steps that resolve the model from the view node,
    /// such as GetCellWidth, can find it. The graphics acquired here are released in the finally
    /// block.
    /// </summary>
    private void CreateNode(TreeModelNode modelNode, TreeListNode viewParent)
    {
      ViewInfo.GInfo.AddGraphics(null);
      try
      {
        TreeModelViewNode viewNode = (TreeModelViewNode) AppendNode(null, viewParent);
        myViewModelMap.SetMapping(viewNode, modelNode);
        viewNode.Expanded = false;
        UpdateNodeExpansionSign(viewNode, modelNode);
        InitializeNode(viewNode, modelNode);
        if (myController.UpdateColumnWidthsOnNodeCreation)
          CalculateColumnsWidths(viewNode);
      } finally
      {
        ViewInfo.GInfo.ReleaseGraphics();
      }
    }

    /// <summary>
    /// Grows each column's minimum width to fit this node's cell. Every column except the last
    /// visible one gets 5 pixels of spacing. For example a 120-pixel cell in a middle column raises
    /// MinWidth to 125, while the default width of 300 stays. A width of -1 means the cell could
    /// not be measured and is ignored.
    /// </summary>
    protected void CalculateColumnsWidths(TreeModelViewNode viewNode)
    {
      foreach (TreeModelViewColumn column in Columns)
      {
        int width = GetCellWidth(viewNode, column);
        if (width != -1)
        {
          if (column.VisibleIndex < VisibleColumnCount - 1)
            width += 5;
          column.MinWidth = Math.Max(column.MinWidth, width);
          column.Width = Math.Max(column.Width, column.MinWidth);
        }
      }
    }

    /// <summary>
    /// With visibility checks active, the expand sign is shown only when at least one child is
    /// visible itself or has visible descendants. This relies on the table holding entries for
    /// every child.
    /// </summary>
    protected virtual void UpdateNodeExpansionSign(TreeModelViewNode viewNode, TreeModelNode modelNode)
    {
      bool hasChildren = modelNode.HasChildren;
      if (hasChildren && VisibilityCheckRequired())
      {
        viewNode.HasChildren = modelNode.ChildrenUnsorted.Any(node =>
          {
            TreeModelNodeVisibility visibility = myModelNodeVisibilities[node];
            return visibility.Visible || visibility.VisibleDescendants > 0;
          });
      }
      else
      {
        viewNode.HasChildren = hasChildren;
      }
    }

    /// <summary>
    /// Children are swept before their parent, so each node's mapping is still in place while its
    /// descendants are processed.
    /// </summary>
    private void SweepNodesRecursive(TreeListNodes nodes)
    {
      foreach (TreeModelViewNode node in nodes)
      {
        if (node.Nodes.Count > 0)
          SweepNodesRecursive(node.Nodes);
        SweepDeadNode(node);
      }
    }

    /// <summary>
    /// Clears cell values, drops the node from the view/model map and the animation set, and
    /// invalidates then removes its highlighters. After this, ViewToModel reports the node as
    /// unmapped.
    /// </summary>
    protected virtual void SweepDeadNode(TreeModelViewNode viewNode)
    {
      foreach (TreeListColumn column in Columns)
        viewNode.SetValue(column, null);
      viewNode.Invalidate();
      myViewModelMap.RemoveLeft(viewNode);
      myAnimations.Remove(viewNode);
      var highlighters = myHighlighters[viewNode];
      foreach (TreeModelViewHighlighter highlighter in highlighters)
        highlighter
          // let the highlighter clean itself up 
          // highlighter does not see whether it is still in use
          .Invalidate();

      // now remove highlighter collection for the node
      myHighlighters.RemoveKey(viewNode);
    }

    /// <summary>
    /// Root nodes are forced open when root lines are hidden, because they cannot be collapsed by
    /// the user. Other nodes use the controller's initial expansion only when no saved state is
    /// about to be restored.
    /// </summary>
    private void InitializeNode(TreeModelViewNode viewNode, TreeModelNode modelNode)
    {
      if (viewNode.ParentNode == null && !OptionsView.ShowRoot)
        viewNode.AlwaysExpanded = true;
      InitializeCells(viewNode, modelNode);
      UpdateNodePresentation(viewNode, modelNode);
      if (viewNode.AlwaysExpanded || mySavedState == null && myController.ExpandNodeInitially(modelNode))
        viewNode.Expanded = true;
    }

    #endregion Nodes management

    #region Rendering

    /// <summary>
    /// Scans the node's cells until any renderer reports an animated icon. The node then joins the
    /// animation set, and a 100 ms repaint timer is created on the first entry. When a node stops
    /// needing animation it leaves the set, and the timer is disposed once the set is empty.
    /// </summary>
    private void UpdateNodeAnimation(TreeModelViewNode viewNode)
    {
      bool animationRequired = false;
      foreach (TreeModelViewColumn column in Columns)
      {
        if (animationRequired)
          break;
        object value = viewNode.GetCellValue(column);
        if (value == null)
          continue;
        ICellRenderer renderer = myCellRenderers[value.GetType()];
        if (renderer == null)
          continue;
        animationRequired = renderer.GetImages(value).Any(image => image is AnimatedIconId);
      }
      bool animated = myAnimations.Contains(viewNode);
      if (animated && !animationRequired)
      {
        myAnimations.Remove(viewNode);
        if (myAnimations.Count == 0)
        {
          myAnimationTimer.Stop();
          myAnimationTimer.Dispose();
          myAnimationTimer = null;
        }
      }
      else if (animationRequired)
      {
        myAnimations.Add(viewNode);
        if (myAnimationTimer == null)
        {
          myAnimationTimer = new Timer {Interval = 100};
          myAnimationTimer.Tick += AnimateImages;
          myAnimationTimer.Start();
        }
      }
    }

    /// <summary>
    /// Each tick repaints the animated nodes only. Exceptions are logged so the timer keeps
    /// running.
    /// </summary>
    private void AnimateImages(object sender, EventArgs e)
    {
      try
      {
        foreach (TreeModelViewNode viewNode in myAnimations)
          InvalidateNode(viewNode);
      }
      catch (Exception exc)
      {
        Logger.LogException(exc);
      }
    }

    /// <summary>
    /// Does nothing for model nodes that have no view node yet.
    /// </summary>
    protected void UpdateNodePresentation(TreeModelNode modelNode)
    {
      TreeModelViewNode viewNode = ModelToView(modelNode);
      if (viewNode == null)
        return;
      UpdateNodePresentation(viewNode, modelNode);
    }

    /// <summary>
    /// Refreshes every model node that carries the given data value and currently has a view node,
    /// as one update batch. Without a model it does nothing.
    /// </summary>
    protected void UpdateNodePresentation([NotNull] object dataValue)
    {
      if (myModel == null)
        return;
      StartUpdate();
      try
      {
        foreach (TreeModelNode modelNode in myModel.GetNodes(dataValue))
        {
          TreeModelViewNode viewNode = ModelToView(modelNode);
          if (viewNode != null) UpdateNodePresentation(viewNode, modelNode);
        }
      }
      finally
      {
        StopUpdate();
      }
    }

    protected void UpdateNodePresentation(TreeModelViewNode viewNode)
    {
      UpdateNodePresentation(viewNode, viewNode.ToModel());
    }

    /// <summary>
    /// The order matters. The expansion sign and visibility come first, then cells are refreshed
    /// with the current expanded/focused/selected state, then animation is decided from the new
    /// cell values, and only then is the row repainted. A data value that caches its presentation
    /// has the cache reset at the end.
    /// </summary>
    protected void UpdateNodePresentation(TreeModelViewNode viewNode, TreeModelNode modelNode)
    {
      StartUpdate();
      try
      {
        UpdateNodeExpansionSign(viewNode, modelNode);
        UpdateNodeVisibility(viewNode, modelNode);
        UpdateNodeCells(viewNode, modelNode, GetPresentationState(viewNode));
        UpdateNodeAnimation(viewNode);
        InvalidateNode(viewNode);
        var cachedPresentation =
          modelNode.DataValue as ICachedPresentation;
        if (cachedPresentation != null)
          cachedPresentation.ResetCache();
      }
      finally
      {
        StopUpdate();
      }
    }

    /// <summary>
    /// When the node's own visibility flips, every ancestor's visible-descendant count moves by one
    /// and the ancestor view nodes are shown or hidden to match. For example, a node becoming
    /// visible under a hidden parent with count 0 raises that count to 1 and shows the parent. The
    /// node itself stays shown while it or any descendant is visible.
    /// </summary>
    protected virtual void UpdateNodeVisibility(TreeModelViewNode viewNode, TreeModelNode modelNode)
    {
      if (!VisibilityCheckRequired())
        return;
      TreeModelNodeVisibility visibility = myModelNodeVisibilities[modelNode];
      bool isVisible = IsModelNodeVisible(modelNode);
      if (isVisible != visibility.Visible)
      {
        for (TreeModelNode ancestor = Model.GetNodeContainer(modelNode);
          ancestor != null;
          ancestor = Model.GetNodeContainer(ancestor))
        {
          TreeModelNodeVisibility ancestorVisibility = myModelNodeVisibilities[ancestor];
          if (isVisible)
            ++ancestorVisibility.VisibleDescendants;
          else
            --ancestorVisibility.VisibleDescendants;
          TreeModelViewNode ancestorViewNode = ModelToView(ancestor);
          if (ancestorViewNode != null)
            ancestorViewNode.Visible = ancestorVisibility.Visible ||
              ancestorVisibility.VisibleDescendants > 0;
        }
        visibility.Visible = isVisible;
      }
      viewNode.Visible = visibility.Visible || visibility.VisibleDescendants > 0;
    }

    /// <summary>
    /// Snapshot passed to UpdateNodeCells so derived classes can render expanded, focused or
    /// selected nodes differently.
    /// </summary>
    public virtual PresentationState GetPresentationState(TreeModelViewNode viewNode)
    {
      return new PresentationState
      {
        Expanded = viewNode.Expanded,
        Focused = viewNode.Focused,
        Selected = viewNode.Selected
      };
    }

    /// <summary>
    /// Recomputes the whole visibility table first, then refreshes every existing view node. The
    /// keys are copied because updates can change the map.
    /// </summary>
    public void UpdateAllNodesPresentation()
    {
      StartUpdate();
      try
      {
        BuildModelNodesVisibility();
        foreach (TreeModelViewNode viewNode in new List<TreeModelViewNode>(myViewModelMap.LeftKeys))
          UpdateNodePresentation(viewNode);
      } finally
      {
        StopUpdate();
      }
    }

    /// <summary>
    /// The input is copied before the loop, so the caller's sequence may change while nodes update.
    /// </summary>
    public void UpdateNodesPresentation(IEnumerable<TreeModelNode> nodes)
    {
      StartUpdate();
      try
        {
          foreach (TreeModelNode modelNode in new List<TreeModelNode>(nodes))
            UpdateNodePresentation(modelNode);
        } finally
        {
          StopUpdate();
        }
    }

    /// <summary>
    /// Called once per new view node to set cell values; UpdateNodeCells refreshes them whenever
    /// the node's presentation is updated.
    /// </summary>
    protected abstract void InitializeCells(TreeModelViewNode viewNode, TreeModelNode modelNode);

    protected abstract void UpdateNodeCells(TreeModelViewNode viewNode, TreeModelNode modelNode,
      PresentationState state);

    #endregion

    #region Context menu

    protected override TreeListHandler CreateHandler()
    {
      return new TreeModelViewHandler(this);
    }

    public virtual TreeModelViewState CreateViewState()
    {
      return new TreeModelViewState(this);
    }

    /// <summary>
    /// Logs a message if a previous state was never restored, then captures the current view state.
    /// RestoreState must follow to clear it.
    /// </summary>
    protected virtual void SaveState()
    {
      if (mySavedState != null)
        Logger.LogMessage("TreeModelView.SaveState was called without restoring previous state");
      mySavedState = CreateViewState();
      mySavedState.Save();
    }

    /// <summary>
    /// The saved state is cleared even when it is missing, so the next SaveState starts fresh.
    /// </summary>
    protected virtual void RestoreState()
    {
      Logger.Assert(mySavedState != null,
        "Saved state should have been created, do you call both Updating/Updated on model?");
      if (mySavedState != null)
        mySavedState.Restore();
      mySavedState = null;
    }

    /// <summary>
    /// Returns null when the point is not over a row.
    /// </summary>
    public TreeModelViewNode PointToNode(Point point)
    {
      TreeListHitTest hitTest = ViewInfo.GetHitTest(point);
      return (TreeModelViewNode) hitTest.Node;
    }

    #endregion

    #region View

    /// <summary>
    /// Resets the shared parameters to the control's font and colors with no effect, then lets each
    /// of the node's highlighters override them.
    /// </summary>
    protected virtual RenderParams GetRenderParams(TreeModelViewNode viewNode)
    {
      myParams.Font = Font;
      myParams.FontStyle = FontStyle.Regular;
      myParams.NeutralForegroundColor = ForeColor;
      myParams.OverrideForegroundColor = Color.Empty;
      myParams.Effect = TextStyle.EffectStyle.Default;
      myParams.EffectColor = Color.Empty;
      OneToListMap<TreeModelViewNode, ITreeModelViewHighlighter>.ValueCollection highlighters =
          myHighlighters[viewNode];
      foreach (TreeModelViewHighlighter highlighter in highlighters)
        highlighter.UpdateParams(myParams);
      return myParams;
    }

    protected override TreeListColumnCollection CreateColumns()
    {
      return new TreeModelViewColumnCollection(this);
    }

    protected override TreeListNode CreateNode(int nodeID, TreeListNodes owner)
    {
      return new TreeModelViewNode(nodeID, owner);
    }

    /// <summary>
    /// Measures a cell for column sizing, or returns -1 when neither a presenter nor a renderer
    /// applies. For the first visible column it adds the state image width, one TreeLevelWidth per
    /// node level and one more when root lines are shown. For example, text of 100 with 16-pixel
    /// state images at level 2 and root lines gives 100 + 17 + 2 × TreeLevelWidth + TreeLevelWidth.
    /// </summary>
    protected virtual int GetCellWidth(TreeModelViewNode viewNode, TreeModelViewColumn column)
    {
      using (IGraphicsContainer graphicsContainer = GraphicsContainer.FromGraphicsOrControl(ViewInfo.GInfo.Graphics, this))
      {
        object value = viewNode.GetCellValue(column);
        TreeModelNode modelNode = viewNode.ToModel();
        ICustomModelNodePresenter custom = myCustomPresenters[modelNode.DataValue.GetType()];
        RenderParams @params = GetRenderParams(viewNode);
        int width;
        if (custom != null)
        {
          Size size = custom.Measure(graphicsContainer.Graphics, modelNode, viewNode, @params);
          width = size.Width;
        }
        else
        {
          ICellRenderer renderer = value == null ? null : myCellRenderers[value.GetType()];
          if (renderer == null)
            return -1;
          width = renderer.Measure(graphicsContainer.Graphics, value, @params).Width;
        }
        if (column.VisibleIndex == 0)
        {
          width += GetStateImageWidth(viewNode);
          width += viewNode.Level*TreeLevelWidth;
          if (OptionsView.ShowRoot)
            width += TreeLevelWidth;
        }
        return width;
      }
    }

    /// <summary>
    /// Zero without a state image list; otherwise the image width plus one pixel.
    /// </summary>
    protected virtual int GetStateImageWidth(TreeModelViewNode node)
    {
      if (StateImageList == null)
        return 0;
      return ((ImageList) StateImageList).ImageSize.Width + 1;
    }

    /// <summary>
    /// Any positive width turns the row indicator on; zero or less turns it off.
    /// </summary>
    protected int IndicatorMargin
    {
      set
      {
        OptionsView.ShowIndicator = value > 0;
        IndicatorWidth = value;
      }
      get { return IndicatorWidth; }
    }

    public bool ShowRootLines
    {
      get { return OptionsView.ShowRoot; }
      set { OptionsView.ShowRoot = value; }
    }

    public TreeModelViewNode FirstNode
    {
      get { return (TreeModelViewNode) Nodes.FirstNode; }
    }

    /// <summary>
    /// Row height is the tallest cell measured by its renderer, or the presenter's height, raised
    /// to MinimumRowHeight, plus GapBetweenRows. For example, cells of 16 and 18 with a minimum of
    /// 20 give 22.
    /// </summary>
    protected internal virtual int CalculateNodeHeight(Graphics g, TreeModelViewNode viewNode)
    {
      if (viewNode == null)
        throw new ArgumentNullException("viewNode");
      using (IGraphicsContainer graphicsContainer = GraphicsContainer.FromGraphicsOrControl(g, this))
      {
        TreeModelNode modelNode = viewNode.ToModel();
        ICustomModelNodePresenter custom = myCustomPresenters[modelNode.DataValue.GetType()];
        RenderParams @params = GetRenderParams(viewNode);
        int height;
        if (custom != null)
        {
          Size size = custom.Measure(graphicsContainer.Graphics, modelNode, viewNode, @params);
          height = size.Height;
        }
        else
        {
          height = 0;
          foreach (TreeModelViewColumn column in Columns)
          {
            object value = viewNode.GetCellValue(column);
            ICellRenderer renderer = value == null ? null : myCellRenderers[value.GetType()];
            if (renderer != null)
            {
              int heightInner = renderer.Measure(graphicsContainer.Graphics, value, @params).Height;
              height = Math.Max(height, heightInner);
            }
          }
        }
        return Math.Max(height, myMinimumRowHeight) + GapBetweenRows;
      }
    }

    /// <summary>
    /// Replaces the base height with CalculateNodeHeight, using the view info's current graphics.
    /// </summary>
    protected override void RaiseCalcNodeHeight(TreeListNode node, ref int nodeHeight)
    {
      nodeHeight = CalculateNodeHeight(ViewInfo.GInfo.Graphics, (TreeModelViewNode) node);
    }

    /// <summary>
    /// Always-expanded nodes refuse to collapse. Exceptions are logged rather than allowed to
    /// escape into the tree list.
    /// </summary>
    protected override void RaiseBeforeCollapse(TreeListNode node, ref bool canCollapse)
    {
      try
      {
        var viewNode = (TreeModelViewNode) node;
        if (viewNode.AlwaysExpanded)
        {
          canCollapse = false;
        }
        else
        {
          base.RaiseBeforeCollapse(node, ref canCollapse);
        }
      }
      catch (Exception ex)
      {
        Logger.LogException(ex);
      }
    }

    /// <summary>
    /// Child view nodes are built lazily just before expansion. If the model yields none, the
    /// expansion is cancelled.
    /// </summary>
    protected override void RaiseBeforeExpand(TreeListNode node, ref bool canExpand)
    {
      try
      {
        base.RaiseBeforeExpand(node, ref canExpand);
        var viewNode = (TreeModelViewNode) node;
        EnsureChildren(viewNode);
        if (viewNode.Nodes.Count == 0)
        {
          canExpand = false;
        }
      }
      catch (Exception ex)
      {
        Logger.LogException(ex);
      }
    }

    /// <summary>
    /// Wraps the base expand-all in one update batch, so the many lazy child builds do not repaint
    /// one by one.
    /// </summary>
    public override void ExpandAll()
    {
      StartUpdate();
      try
      {
        base.ExpandAll();
      }
      finally
      {
        StopUpdate();
      }
    }

    /// <summary>
    /// After an expansion, a single child that has children is opened too when the controller asks
    /// for it, which can cascade down a chain. The node is then refreshed so cells can show
    /// expanded state, unless the node has become invalid meanwhile.
    /// </summary>
    protected override void RaiseAfterExpand(TreeListNode node)
    {
      try
      {
        base.RaiseAfterExpand(node);
        if (myController.AutoExpandSingleChild && node.Nodes.Count == 1 && node.Nodes[0].HasChildren)
          node.Nodes[0].Expanded = true;
        var viewNode = (TreeModelViewNode) node;
        ExecuteWithGuard("RaiseAfterExpand", () =>
          {
            if (viewNode.Valid)
              UpdateNodePresentation(viewNode);
          });
      }
      catch (Exception ex)
      {
        Logger.LogException(ex);
      }
    }

    /// <summary>
    /// With RemoveOnCollapse set, the children are discarded before the refresh, so the next expand
    /// rebuilds them from the model.
    /// </summary>
    protected override void RaiseAfterCollapse(TreeListNode node)
    {
      try
      {
        base.RaiseAfterCollapse(node);
        var viewNode = (TreeModelViewNode) node;
        if (myRemoveOnCollapse)
          RemoveNodeChildren(viewNode);
        ExecuteWithGuard("RaiseAfterCollapse", () =>
          {
            if (viewNode.Valid)
              UpdateNodePresentation(viewNode);
          });
      }
      catch (Exception ex)
      {
        Logger.LogException(ex);
      }
    }

    /// <summary>
    /// Sweeps the whole subtree, then removes the nodes and recomputes the expansion sign from the
    /// model.
    /// </summary>
    protected void RemoveNodeChildren(TreeModelViewNode viewNode)
    {
      SweepNodesRecursive(viewNode.Nodes);
      viewNode.Nodes.Clear();
      UpdateNodeExpansionSign(viewNode, viewNode.ToModel());
    }

    #endregion

    #region Key Handling

    /// <summary>
    /// While a quick search box exists, Backspace is not treated as an input key, so it reaches
    /// ProcessDialogKey. Escape, Up and Down go the same way while the box is visible.
    /// </summary>
    protected override bool IsInputKey(Keys key)
    {
      if (myQuickSearchBox != null)
      {
        if (key == Keys.Back)
          return false;
        switch (key)
        {
          case Keys.Escape:
          case Keys.Up:
          case Keys.Down:
            if (myQuickSearchBox.Visible)
              return false;
            break;
        }
      }
      return base.IsInputKey(key);
    }

    /// <summary>
    /// Ctrl+Tab is left to the parent after any edit is cancelled. With a quick search box:
    /// Backspace is always consumed, Escape clears the search, Up and Down jump between matches
    /// unless filter mode is on, and Ctrl+A selects every visible node when no editor is active.
    /// </summary>
    protected override bool ProcessDialogKey(Keys keyData)
    {
      if (keyData == (Keys.Control | Keys.Tab) ||
        keyData == (Keys.Control | Keys.Shift | Keys.Tab))
      {
        if (ActiveEditor != null)
          CancelCurrentEdit();
        return false;
      }
      if (myQuickSearchBox != null)
      {
        if (keyData == Keys.Back)
        {
          if (myQuickSearchBox.Visible)
            myQuickSearchBox.ProcessBackspace();
          return true;
        }
        if (myQuickSearchBox.Visible)
        {
          switch (keyData)
          {
            case Keys.Escape:
              myQuickSearchBox.Clear();
              return true;
            case Keys.Up:
              if (!myQuickSearchBox.FilterChecked)
              {
                GoToPrevMatch(false, false);
                return true;
              }
              break;
            case Keys.Down:
              if (!myQuickSearchBox.FilterChecked)
              {
                GoToNextMatch(false, false);
                return true;
              }
              break;
          }
        }
        if (ActiveEditor == null && keyData == (Keys.Control | Keys.A))
        {
          return SelectVisibleNodes();
        }
      }
      return base.ProcessDialogKey(keyData);
    }

    /// <summary>
    /// Plain Left collapses an open node or moves to its parent, and plain Right opens a closed
    /// node or moves to its first child. Enter, Delete, numeric multiply, cut, copy and paste go to
    /// overridable handlers, and Insert only when nothing else handled the key. Unhandled keys go
    /// to the base, and the result is stored in myKeyHandled so OnKeyPress can swallow the
    /// character.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
      try
      {
        myKeyHandled = false;
        if (e.Modifiers == Keys.None)
        {
          TreeModelViewNode node = FocusedNode;
          if (e.KeyCode == Keys.Left && node != null)
          {
            if (node.Expanded && node.HasChildren)
            {
              ExecuteWithGuard("OnKeyDown", () => node.Expanded = false);
              e.Handled = true;
            }
            else if (node.ParentNode != null)
            {
              FocusedNode = (TreeModelViewNode) node.ParentNode;
              e.Handled = true;
            }
          }
          if (e.KeyCode == Keys.Right && node != null && node.HasChildren)
          {
            if (!node.Expanded)
              ExecuteWithGuard("OnKeyDown", () => node.Expanded = true);
            else
              FocusedNode = (TreeModelViewNode) node.FirstNode;
            e.Handled = true;
          }
        }
        if (e.KeyCode == Keys.Return)
          e.Handled = HandleEnter(e.Modifiers);
        if (e.KeyCode == Keys.Delete)
          e.Handled = HandleDelete(e.Modifiers);
        if (e.KeyCode == Keys.Multiply)
          e.Handled = HandleExpandSubtree(e.Modifiers);
        if (e.IsCutAction())
          e.Handled = HandleCut();
        if (e.IsPasteAction())
          e.Handled = HandlePaste();
        if (e.IsCopyAction())
        {
          if (!HandleCopy())
          {
            // When HandleCopy declines, the shared text copy action is run instead. Copy keys are
            // always marked handled.
            ExecuteWithGuard("Copy", () =>
              myActionManager.Defs.TryGetActionDefById("TextControl.Copy").EvaluateAndExecute(myActionManager));
          }
          e.Handled = true;
        }
        if (!e.Handled && e.KeyCode == Keys.Insert)
          e.Handled = HandleInsert(e.Modifiers);
        if (!e.Handled)
          base.OnKeyDown(e);

        myKeyHandled = e.Handled;
        // Numeric plus and minus always suppress their KeyPress so they never reach the quick
        // search box.
        if (e.KeyCode == Keys.Add || e.KeyCode == Keys.Subtract)
        {
          myKeyHandled = true;
        }
      }
      catch (Exception exception)
      {
        Logger.LogException(exception);
      }
    }

    /// <summary>
    /// Focuses the first row that CanFocusNode accepts and makes it the only selection. Returns
    /// null when no row is acceptable. MoveLastVisible does the same from the bottom up.
    /// </summary>
    public override TreeListNode MoveFirst()
    {
      for (int visibleIndex = 0; visibleIndex < RowCount; visibleIndex++)
      {
        TreeListNode node = GetNodeByVisibleIndex(visibleIndex);
        if (CanFocusNode(FocusedNode, node))
        {
          FocusedRowIndex = visibleIndex;
          Selection.Clear();
          Selection.Add(FocusedNode);
          return FocusedNode;
        }
      }
      return null;
    }

    public override TreeListNode MoveLastVisible()
    {
      for (int visibleIndex = RowCount - 1; visibleIndex >= 0; visibleIndex--)
      {
        TreeListNode node = GetNodeByVisibleIndex(visibleIndex);
        if (CanFocusNode(FocusedNode, node))
        {
          FocusedRowIndex = visibleIndex;
          Selection.Clear();
          Selection.Add(FocusedNode);
          return FocusedNode;
        }
      }
      return null;
    }

    /// <summary>
    /// Used by Ctrl+A: the selection becomes every visible node that is reachable through expanded
    /// parents, and the key is reported as handled.
    /// </summary>
    private bool SelectVisibleNodes()
    {
      Selection.Clear();
      var list = new List<TreeModelViewNode>();
      CollectVisibleNodes(Nodes, list);
      Selection.Add(list);
      return true;
    }

    /// <summary>
    /// Pre-order walk that skips hidden nodes together with their subtrees and does not descend
    /// into collapsed nodes.
    /// </summary>
    protected static void CollectVisibleNodes(TreeListNodes nodes, ICollection<TreeModelViewNode> list)
    {
      foreach (TreeModelViewNode node in nodes)
      {
        if (node.Visible)
        {
          list.Add(node);
          if (node.Expanded)
            CollectVisibleNodes(node.Nodes, list);
        }
      }
    }

    /// <summary>
    /// One message id is routed to HandlePaste and another to HandleContextMenu. Both are consumed
    /// without reaching the base. Exceptions from message handling are logged.
    /// </summary>
    protected override void WndProc(ref Message m)
    {
      try
      {
        if (m.Msg == 0x302)
        {
          HandlePaste();
          return;
        }
        if (m.Msg == 0x7B)
        {
          HandleContextMenu(m);
          return;
        }
        base.WndProc(ref m);
      }
      catch (Exception exception)
      {
        Logger.LogException(exception);
      }
    }

    /// <summary>
    /// An lParam of -1 marks a keyboard-invoked menu, which is placed at the control's center.
    /// Otherwise the signed screen coordinates in the low and high words are converted to client
    /// coordinates. Points outside the client area are ignored, and the control takes focus before
    /// ContextMenuRequested is raised.
    /// </summary>
    private void HandleContextMenu(Message m)
    {
      Point pt;
      bool keyboard = false;
      if ((int)(long)m.LParam == -1)
      {
        keyboard = true;
        pt = new Point(Width/2, Height/2);
      }
      else
      {
        pt = PointToClient(new Point((short)Macros.LOWORD(m.LParam), (short)Macros.HIWORD(m.LParam)));
      }

      if (!ClientRectangle.Contains(pt))
        return;

      Focus();
      if (ContextMenuRequested != null)
        ContextMenuRequested(this, new ContextMenuEventArgs(pt, !keyboard));
    }

    protected virtual bool HandleCut()
    {
      return false;
    }

    protected virtual bool HandleCopy()
    {
      return false;
    }

    /// <summary>
    /// Text on the clipboard is typed into the quick search box when one exists. Other data, or no
    /// box, returns false.
    /// </summary>
    protected virtual bool HandlePaste()
    {
      var text = System.Windows.Forms.Clipboard.GetData(DataFormats.Text) as string;
      if (text != null && myQuickSearchBox != null)
      {
        myQuickSearchBox.ProcessPaste(text);
        return true;
      }
      return false;
    }

    /// <summary>
    /// The base click handling runs only when HandleClick did not handle the click.
    /// </summary>
    protected override void OnClick(EventArgs e)
    {
      try
      {
        if (!HandleClick(ModifierKeys))
          base.OnClick(e);
      }
      catch (Exception exception)
      {
        Logger.LogException(exception);
      }
    }

    /// <summary>
    /// Mouse capture is released first. A double click on a cell that HandleDoubleClick did not
    /// handle toggles the node's expansion.
    /// </summary>
    protected override void OnMouseDoubleClick(MouseEventArgs args)
    {
      try
      {
        base.OnMouseDoubleClick(args);
        TreeListHitInfo hitInfo = CalcHitInfo(args.Location);
        Capture = false;
        if (hitInfo.HitInfoType == HitInfoType.Cell && !HandleDoubleClick(ModifierKeys))
          ExecuteWithGuard("OnMouseDoubleClick", () => hitInfo.Node.Expanded = !hitInfo.Node.Expanded);
      }
      catch (Exception exception)
      {
        Logger.LogException(exception);
      }
    }

    /// <summary>
    /// Without Shift it expands DefaultExpandLevels levels below the focused node; with Shift it
    /// collapses the whole subtree. It handles the key only when the node has children.
    /// </summary>
    protected virtual bool HandleExpandSubtree(Keys modifiers)
    {
      TreeModelViewNode node = FocusedNode;
      if (node != null && node.HasChildren)
      {
        ExecuteWithGuard("HandleExpandSubtree", () =>
          {
            if ((modifiers & Keys.Shift) == 0)
              ExpandAll(node);
            else
              CollapseAll(node);
          });
        return true;
      }
      return false;
    }

    #endregion

    #region Highlighters

    public ICellRenderer GetRenderer(object data)
    {
      if (data == null)
        return null;
      return myCellRenderers[data.GetType()];
    }

    /// <summary>
    /// The highlighter is invalidated before removal, so a caller still holding it sees it as dead,
    /// and the node is repainted without it.
    /// </summary>
    public void RemoveHighlighter(ITreeModelViewHighlighter highlighter)
    {
      var viewHighlighter = (TreeModelViewHighlighter) highlighter;
      viewHighlighter.Invalidate();
      // before removing such an odd thing as highlighter
      // let it invalidate itself and update the visuals for a corresponding node
      myHighlighters.RemoveValue(viewHighlighter.ViewNode, viewHighlighter);
      InvalidateNode(viewHighlighter.ViewNode);
    }

    /// <summary>
    /// The new highlighter takes effect on the next paint through GetRenderParams; the node is
    /// invalidated so that paint happens.
    /// </summary>
    public ITreeModelViewHighlighter AddHighlighter(TreeModelViewNode viewNode, Color foreColor,
      TextStyle.EffectStyle effect, Color effectColor)
    {
      var highlighter = new TreeModelViewHighlighter(viewNode, foreColor, effect, effectColor);
      myHighlighters.AddValue(highlighter.ViewNode, highlighter);
      InvalidateNode(highlighter.ViewNode);
      return highlighter;
    }

    #endregion

    #region Cell rendering

    /// <summary>
    /// Adding a second renderer for the same type is left to the map's Add behavior.
    /// </summary>
    public void RegisterRenderer(Type type, ICellRenderer renderer)
    {
      myCellRenderers.Add(type, renderer);
    }

    #endregion

    #region Node expanding

    /// <summary>
    /// Null makes RaiseCustomDrawColumnHeader fall back to base header drawing. Changes repaint the
    /// control and its children.
    /// </summary>
    public ITreeViewColumnHeaderRenderer ColumnHeaderRenderer
    {
      get { return myColumnHeaderRenderer; }
      set
      {
        if (myColumnHeaderRenderer == value)
          return;
        myColumnHeaderRenderer = value;
        Invalidate(true);
      }
    }

    public void ExpandAll(TreeModelViewNode node)
    {
      ExpandRecursive(node, myDefaultExpandLevels);
    }

    public void ExpandAll(TreeModelViewNode node, int levels)
    {
      ExpandRecursive(node, levels);
    }

    /// <summary>
    /// Expanding a node triggers RaiseBeforeExpand, which builds its child view nodes, so the
    /// children exist by the time they are walked. For example levels 2 opens the node and its
    /// children but not its grandchildren, and levels 0 does nothing.
    /// </summary>
    protected virtual void ExpandRecursive(TreeModelViewNode node, int levels)
    {
      if (levels == 0)
        return;
      node.Expanded = true;
      if (!node.HasChildren || node.Nodes.Count <= 0) 
        return;
      for (int i = 0; i < node.Nodes.Count; i++)
        ExpandRecursive((TreeModelViewNode)node.Nodes[i], levels - 1);
    }

    /// <summary>
    /// Collapses descendants before the node itself, over child view nodes that already exist only.
    /// </summary>
    public void CollapseAll(TreeModelViewNode node)
    {
      if (node.HasChildren && node.Nodes.Count > 0)
        for (int i = 0; i < node.Nodes.Count; i++)
          CollapseAll((TreeModelViewNode) node.Nodes[i]);
      node.Expanded = false;
    }

    #endregion

    #region IO

    protected virtual bool HandleDelete(Keys modifiers)
    {
      return false;
    }

    protected virtual bool HandleInsert(Keys modifiers)
    {
      return false;
    }

    /// <summary>
    /// Raises Navigate for the focused node, transferring focus when Control is held. If no handler
    /// claims it, a node with children toggles its expansion.
    /// </summary>
    protected virtual bool HandleEnter(Keys modifiers)
    {
      TreeModelViewNode viewNode = FocusedNode;
      if (viewNode == null)
        return false;
      var e = new TreeModelViewNavigateEventArgs(viewNode, (modifiers & Keys.Control) != 0);
      OnNavigate(e);
      if (e.Handled)
        return true;
      if (viewNode.HasChildren)
      {
        ExecuteWithGuard("HandleEnter", () => viewNode.Expanded = !viewNode.Expanded);
        return true;
      }
      return false;
    }

    protected virtual void OnNavigate(TreeModelViewNavigateEventArgs e)
    {
      if (Navigate != null)
        Navigate(this, e);
    }

    public event EventHandler FocusedNodeDoubleClicked;
    public event EventHandler FocusedNodeClicked;

    /// <summary>
    /// Always raises FocusedNodeDoubleClicked, then Navigate with focus transfer; a handled
    /// Navigate stops the default expand toggle.
    /// </summary>
    protected virtual bool HandleDoubleClick(Keys modifiers)
    {
      if (FocusedNodeDoubleClicked != null)
      {
        FocusedNodeDoubleClicked(this, new EventArgs());
      }
      var e = new TreeModelViewNavigateEventArgs(FocusedNode, true);
      OnNavigate(e);
      return e.Handled;
    }

    /// <summary>
    /// FocusedNodeClicked is always raised, while Navigate without focus transfer is raised only
    /// when NavigateOnClick is set.
    /// </summary>
    protected virtual bool HandleClick(Keys modifiers)
    {
      if (FocusedNodeClicked != null)
      {
        FocusedNodeClicked(this, new EventArgs());
      }

      if (myNavigateOnClick)
      {
        var e = new TreeModelViewNavigateEventArgs(FocusedNode, false);
        OnNavigate(e);
        return e.Handled;
      }
      return false;
    }

    #endregion

    #region Iterations

    /// <summary>
    /// A null predicate accepts all nodes and a null start node starts at the tree's boundary. The
    /// public IterateForward and IterateBackwards overloads only fill in these defaults.
    /// </summary>
    protected virtual TreeModelViewNodeIterator CreateIterator(Predicate<TreeModelViewNode> predicate,
      TreeModelViewNodeIterator.IterationDirection direction, TreeModelViewNode startNode)
    {
      return new TreeModelViewNodeIterator(this, predicate, direction, startNode);
    }

    public IEnumerable<TreeModelViewNode> IterateForward()
    {
      return CreateIterator(null, TreeModelViewNodeIterator.IterationDirection.Forward, null);
    }

    public IEnumerable<TreeModelViewNode> IterateForward(TreeModelViewNode startNode)
    {
      return CreateIterator(null, TreeModelViewNodeIterator.IterationDirection.Forward, startNode);
    }

    public IEnumerable<TreeModelViewNode> IterateForward(Predicate<TreeModelViewNode> predicate)
    {
      return CreateIterator(predicate, TreeModelViewNodeIterator.IterationDirection.Forward, null);
    }

    public IEnumerable<TreeModelViewNode> IterateForward(Predicate<TreeModelViewNode> predicate,
      TreeModelViewNode startNode)
    {
      return CreateIterator(predicate, TreeModelViewNodeIterator.IterationDirection.Forward, startNode);
    }

    public IEnumerable<TreeModelViewNode> IterateBackwards()
    {
      return CreateIterator(null, TreeModelViewNodeIterator.IterationDirection.Backwards, null);
    }

    public IEnumerable<TreeModelViewNode> IterateBackwards(Predicate<TreeModelViewNode> predicate)
    {
      return CreateIterator(predicate, TreeModelViewNodeIterator.IterationDirection.Backwards, null);
    }

    public IEnumerable<TreeModelViewNode> IterateBackwards(Predicate<TreeModelViewNode> predicate,
      TreeModelViewNode startNode)
    {
      return CreateIterator(predicate, TreeModelViewNodeIterator.IterationDirection.Backwards, startNode);
    }

    public IEnumerable<TreeModelViewNode> IterateBackwards(TreeModelViewNode startNode)
    {
      return CreateIterator(null, TreeModelViewNodeIterator.IterationDirection.Backwards, startNode);
    }

    #endregion

    #region View-model fundamentals

    /// <summary>
    /// Throws for null and asserts that the view is not disposed. An unmapped node is logged with a
    /// message that says whether it was swept or never mapped, and null is returned.
    /// </summary>
    [CanBeNull]
    internal TreeModelNode ViewToModel([NotNull] TreeModelViewNode viewNode)
    {
      if (viewNode == null)
        throw new ArgumentNullException("viewNode");
      Logger.Assert(!IsDisposed, "View is disposed");
      TreeModelNode modelNode;
      if (!myViewModelMap.TryGetRightByLeft(viewNode, out modelNode))
      {
        Logger.Fail(
          viewNode.Valid
            ? "View/model mapping not established for node: {0}"
            : "View node is no longer valid: {0}", viewNode);
        return null;
      }
      return modelNode;
    }

    /// <summary>
    /// Returns null when the model node has no view node yet; EnsureModelToView creates one when
    /// possible.
    /// </summary>
    [CanBeNull]
    public TreeModelViewNode ModelToView([NotNull] TreeModelNode modelNode)
    {
      if (modelNode == null)
        throw new ArgumentNullException("modelNode");
      TreeModelViewNode viewNode;
      myViewModelMap.TryGetLeftByRight(modelNode, out viewNode);
      return viewNode;
    }

    public TreeModelViewNode EnsureModelToView(TreeModelNode modelNode)
    {
      TreeModelViewNode viewNode = ModelToView(modelNode);
      if (viewNode == null)
      {
        BuildNodeChain(modelNode);
        viewNode = ModelToView(modelNode);
      }
      return viewNode;
    }

    #endregion

    #region Quick search

    /// <summary>
    /// Rows start below the quick search box while it is shown, so the box never covers the first
    /// row.
    /// </summary>
    private Rectangle CalculateWindow()
    {
      if (myQuickSearchBox != null && myQuickSearchBox.Visible)
      {
        Rectangle r = ClientRectangle;
        return Rectangle.FromLTRB(r.Left, r.Top + myQuickSearchBox.Height, r.Right, r.Bottom);
      }
      else
        return ClientRectangle;
    }

    /// <summary>
    /// Stops the filter timer, detaches and disposes the box, and clears the filter text. Nodes
    /// already hidden are only shown again on the next presentation update.
    /// </summary>
    private void RemoveQuickSearchBox()
    {
      if (myQuickSearchTimer != null)
      {
        myQuickSearchTimer.Dispose();
        myQuickSearchTimer = null;
      }
      Controls.Remove(myQuickSearchBox);
      myQuickSearchBox.VisibleChanged -= OnQuickSearchVisibleChanged;
      myQuickSearchBox.SearchTextChanged -= OnQuickSearchTextChanged;
      myQuickSearchBox.FilterStateChanged -= OnFilterStateChanged;
      myQuickSearchBox.Dispose();
      myFilterText = null;
      myQuickSearchBox = null;
    }

    /// <summary>
    /// The box starts hidden and docked at the top; its events drive searching and filtering.
    /// </summary>
    private void CreateQuickSearchBox()
    {
      myQuickSearchBox = new QuickSearchBox(Environment) { Dock = DockStyle.Top, Visible = false };
      myQuickSearchBox.VisibleChanged += OnQuickSearchVisibleChanged;
      myQuickSearchBox.SearchTextChanged += OnQuickSearchTextChanged;
      myQuickSearchBox.FilterStateChanged += OnFilterStateChanged;
      Controls.Add(myQuickSearchBox);
    }

    /// <summary>
    /// Turning filter mode on takes the current search text as the filter, and turning it off
    /// clears it. A pending debounce tick is cancelled and every node is updated at once.
    /// </summary>
    private void OnFilterStateChanged(object sender, EventArgs e)
    {
      if (myQuickSearchTimer != null)
        myQuickSearchTimer.Stop();
      myFilterText = myQuickSearchBox.FilterChecked ? myQuickSearchBox.SearchText : null;
      ExecuteWithGuard("OnFilterStateChanged", UpdateAllNodesPresentation);
    }

    /// <summary>
    /// Empty text in filter mode clears the filter immediately. Non-empty text without filtering
    /// jumps to the nearest match, including the current node, wrapping to the top. In filter mode
    /// the 300 ms timer is restarted on each change, so the filter is applied only after typing
    /// pauses.
    /// </summary>
    private void OnQuickSearchTextChanged(object sender, EventArgs e)
    {
      ExecuteWithGuard("OnQuickSearchTextChanged", () =>
        {
          string searchText = myQuickSearchBox.SearchText;
          if (string.IsNullOrEmpty(searchText))
          {
            if (myQuickSearchBox.FilterChecked)
            {
              if (myQuickSearchTimer != null)
                myQuickSearchTimer.Stop();
              myFilterText = null;
              UpdateAllNodesPresentation();
            }
            return;
          }
          if (!myQuickSearchBox.FilterChecked)
          {
            // move to the closest node of which the match begins with searchText
            GoToNextMatch(true, true);
          }
          else
          {
            if (myQuickSearchTimer == null)
            {
              myQuickSearchTimer = new Timer {Interval = 300};
              myQuickSearchTimer.Tick += (sender, e) =>
                {
                  try
                  {
                    // The timer is stopped first so a tick applies the filter once. The text is
                    // read again here because it may have changed after the timer started.
                    myQuickSearchTimer.Stop();
                    myFilterText = myQuickSearchBox.SearchText;
                    ExecuteWithGuard("OnQuickSearchTextChanged.TimerTick", () =>
                      {
                        OnQuickSearchNodesVisibilityUpdate();
                        GoToNextMatch(true, true);
                      });
                  }
                  catch (Exception exception)
                  {
                    Logger.LogException(exception);
                  }
                };
            }
            myQuickSearchTimer.Start();
          }
        });
    }

    private void OnQuickSearchNodesVisibilityUpdate()
    {
      UpdateAllNodesPresentation();
      // make sure the top visible node item is indeed the topmost node in a resultant tree
      TopVisibleNodeIndex = 0;
    }

    /// <summary>
    /// Searches forward from the focused node for a quick-search match. With allowCurrent false, a
    /// match on the focused node itself is skipped in favor of the next one. With allowLoop, the
    /// search falls back to the first match from the top. When nothing matches, focus is unchanged.
    /// </summary>
    private void GoToNextMatch(bool allowCurrent, bool allowLoop)
    {
      TreeModelViewNode node = null;
      using (IEnumerator<TreeModelViewNode> enumerator = IterateForward(QuickSearchPredicate, FocusedNode).GetEnumerator())
      {
        if (enumerator.MoveNext())
          node = enumerator.Current;
        if (node == FocusedNode && !allowCurrent)
        {
          node = null;
          if (enumerator.MoveNext())
            node = enumerator.Current;
        }
      }
      if (node == null && allowLoop)
      {
        using (IEnumerator<TreeModelViewNode> enumerator = IterateForward(QuickSearchPredicate, null).GetEnumerator())
        {
          if (enumerator.MoveNext())
            node = enumerator.Current;
        }
      }
      if (node != null)
        FocusedNode = node;
    }

    /// <summary>
    /// Mirror of GoToNextMatch that walks backwards and wraps to the last match.
    /// </summary>
    private void GoToPrevMatch(bool allowCurrent, bool allowLoop)
    {
      TreeModelViewNode node = null;
      using (IEnumerator<TreeModelViewNode> enumerator = IterateBackwards(QuickSearchPredicate, FocusedNode).GetEnumerator())
      {
        if (enumerator.MoveNext())
          node = enumerator.Current;
        if (node == FocusedNode && !allowCurrent)
        {
          node = null;
          if (enumerator.MoveNext())
            node = enumerator.Current;
        }
      }
      if (node == null && allowLoop)
      {
        using (IEnumerator<TreeModelViewNode> enumerator = IterateBackwards(QuickSearchPredicate, null).GetEnumerator())
        {
          if (enumerator.MoveNext())
            node = enumerator.Current;
        }
      }
      if (node != null)
        FocusedNode = node;
    }

    /// <summary>
    /// Matches against the box's live search text rather than the filter text, so navigation works
    /// without filter mode too.
    /// </summary>
    private bool QuickSearchPredicate(TreeModelViewNode viewNode)
    {
      TreeModelNode modelNode = viewNode.ToModel();
      return myController.QuickSearchMatches(modelNode, myQuickSearchBox.SearchText);
    }

    /// <summary>
    /// Showing or hiding the box while a filter is active clears the filter and updates every node.
    /// Otherwise only the layout is recalculated, because the box changes the row area.
    /// </summary>
    private void OnQuickSearchVisibleChanged(object sender, EventArgs e)
    {
      if (myFilterText != null)
      {
        myFilterText = null;
        ExecuteWithGuard("OnQuickSearchVisibleChanged", UpdateAllNodesPresentation);
      }
      else
      {
        LayoutChanged();
      }
    }

    /// <summary>
    /// A character whose key was already handled in OnKeyDown is swallowed. Letters, digits and
    /// punctuation are typed into the quick search box when one exists. Everything else goes to the
    /// base.
    /// </summary>
    protected override void OnKeyPress(KeyPressEventArgs e)
    {
      if (myKeyHandled)
      {
        e.Handled = true;
        myKeyHandled = false;
      }
      else if (myQuickSearchBox != null && (Char.IsLetterOrDigit(e.KeyChar) || Char.IsPunctuation(e.KeyChar)))
      {
        ExecuteWithGuard("OnKeyPress", () => myQuickSearchBox.Process(e.KeyChar));
        e.Handled = true;
      }
      else
      {
        base.OnKeyPress(e);
      }
    }

    #endregion Quick search

    #region Mouse

    protected override void OnMouseDown(MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Right)
      {
        // When right mouse button is pressed, WinForms walks up the chain of
        // ContextMenu-s until to recent found non-null ContextMenu. Unfortuantely,
        // it continues walking up the controls chain after invoking a context menu
        // and if it found a TreeView, this TreeView is shown in the context menu. To
        // prevent such behavior, capture mouse early and reset it in OnMouseUp.
        Capture = true;
      }
      else if (myController.DragDropSupported && e.Button == MouseButtons.Left)
      {
        // The dead zone is the system drag size centered on the press point; OnMouseMove starts a
        // drag only after the pointer leaves it.
        Capture = true;
        Size dragSize = SystemInformation.DragSize;
        myDragRectangle = new Rectangle(e.Location.X - dragSize.Width/2, e.Location.Y - dragSize.Height/2,
          dragSize.Width, dragSize.Height);
        // When mouse is down and up without moving, Capture is reset. Not to lose e.Location, we call base class
        // method before Capture is set to false.
        OptionsBehavior.KeepSelectedOnClick = true;
        base.OnMouseDown(e);
        OptionsBehavior.KeepSelectedOnClick = false;
      }
      else
      {
        base.OnMouseDown(e);
      }
    }

    /// <summary>
    /// A right button release that this control captured raises ContextMenuRequested when it lands
    /// inside the client area. A left release clears the pending drag.
    /// </summary>
    protected override void OnMouseUp(MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Right && Capture)
      {
        Capture = false;
        if (ClientRectangle.Contains(e.Location) && ContextMenuRequested != null)
        {
          ContextMenuRequested(this, new ContextMenuEventArgs(e.Location, true));
        }
      }
      else if (e.Button == MouseButtons.Left && myDragRectangle != null)
      {
        Capture = false;
        myDragRectangle = null;
      }
      base.OnMouseUp(e);
    }

    /// <summary>
    /// A drag starting over empty space is abandoned. An unselected node under the pointer becomes
    /// the focused and only selected node, and the current selection is what gets dragged. The
    /// controller fills the data object and returns the allowed effects; with none, no drag starts.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
      // http://www.codeproject.com/KB/treeview/DragDropTree.aspx
      // Handling _dragRectangle ensures that dragging node is selected at DragEnter and DragOver
      if (myDragRectangle != null && e.Button == MouseButtons.Left)
      {
        if (!myDragRectangle.Value.Contains(e.Location))
        {
          TreeListHitInfo hitInfo = CalcHitInfo(e.Location);
          if (hitInfo.Node == null)
          {
            Capture = false;
            myDragRectangle = null;
            return;
          }
          if (!hitInfo.Node.Selected)
            FocusedNode = (TreeModelViewNode) hitInfo.Node;

          var dragObject = new DataObject();
          var dragObjects = new List<TreeModelViewNode>(Selection.Cast<TreeModelViewNode>());

          // Reset _mouseDownAtCharacter before DoDragDrop because DoDragDrop seems to block the  
          // event loop even though the Effect parameter is set to .None  
          Capture = false;
          myDragRectangle = null;

          var dragAndDrop = myController as ITreeViewControllerWithDragAndDrop;
          if (dragAndDrop != null)
          {
            DragDropEffects allowedEffects = dragAndDrop.DragStarting(dragObjects, dragObject);
            if (allowedEffects != DragDropEffects.None)
              DoDragDrop(dragObject, allowedEffects);
          }
          return;
        }
      }
      base.OnMouseMove(e);
    }

    protected override void OnDragLeave(EventArgs e)
    {
      // Reset dragged node.  OnDragLeave can be triggered by e.g.
      // dragging a node over a window to the side of the TreeView.
      myDragAnchor = null;
      Invalidate();
    }

    /// <summary>
    /// Each drag-over recomputes the drop zone and its effect. Within 16 pixels of the top or
    /// bottom edge it scrolls by one row, then repaints the feedback.
    /// </summary>
    protected override void OnDragOver(DragEventArgs drgevent)
    {
      var controllerWithDragAndDrop = myController as ITreeViewControllerWithDragAndDrop;
      if (controllerWithDragAndDrop != null)
      {
        drgevent.Effect = CalculateDragZone(drgevent, controllerWithDragAndDrop);
        // scrolling
        int mouseY = PointToClient(new Point(drgevent.X, drgevent.Y)).Y;
        if (mouseY < (ClientRectangle.Top + 16))
          DragScrollUp();
        else if (mouseY > (ClientHeight - 16))
          DragScrollDown();
        Invalidate();
      }
    }

    /// <summary>
    /// Splits the row under the pointer into a top quarter (before), a middle half (into) and a
    /// bottom quarter (after), then merges away zones the controller disallows. For example, a
    /// 20-pixel row gives 5, 10 and 5 pixels. Without Into, both outer zones take 5 more pixels
    /// each and meet at the middle. When only one outer zone remains, it takes the whole row. The
    /// zone containing the pointer sets myDragLocation and the returned effect.
    /// </summary>
    private DragDropEffects CalculateDragZone(DragEventArgs drgevent,
      ITreeViewControllerWithDragAndDrop controllerWithDragAndDrop)
    {
      TreeListHitInfo hitInfo = CalcHitInfo(PointToClient(new Point(drgevent.X, drgevent.Y)));
      myDragAnchor = (TreeModelViewNode) hitInfo.Node;

      Rectangle rowRect = hitInfo.Bounds;
      DragResponse response = controllerWithDragAndDrop.Dragging(myDragAnchor, drgevent);

      Rectangle beforeRect = Rectangle.FromLTRB(rowRect.Left, rowRect.Top,
        rowRect.Right, rowRect.Top + rowRect.Height/4);
      Rectangle intoRect = Rectangle.FromLTRB(rowRect.Left, rowRect.Top + rowRect.Height/4,
        rowRect.Right, rowRect.Bottom - rowRect.Height/4);
      Rectangle afterRect = Rectangle.FromLTRB(rowRect.Left, rowRect.Bottom - rowRect.Height/4,
        rowRect.Right, rowRect.Bottom);

      /*
     *  Replacing the following is OK:
     *  1. Before with Into;
     *  2. After  with Into;
     *  3. Into   with Before+Into+After;
     *  4. One of Before, Into, After with Before+After.
     *  
     *  Any other would result in a confusion.
     *  If error has been made, it is silently fixed.
     *  TreeModelView will not control what effects user really wants to allow.
     *  TreeController is guaranteed to get same values as are king here.
     */


      if (response.BeforeEffects == DragDropEffects.None)
      {
        intoRect = Rectangle.FromLTRB(intoRect.Left, beforeRect.Top, intoRect.Right, intoRect.Bottom);
        beforeRect = Rectangle.Empty;
      }

      if (response.AfterEffects == DragDropEffects.None)
      {
        intoRect = Rectangle.FromLTRB(intoRect.Left, intoRect.Top, intoRect.Right, afterRect.Bottom);
        afterRect = Rectangle.Empty;
      }

      if (response.IntoEffects == DragDropEffects.None)
      {
        if (!beforeRect.IsEmpty || !afterRect.IsEmpty)
        {
          if (beforeRect.IsEmpty)
            afterRect = rowRect;
          else if (afterRect.IsEmpty)
            beforeRect = rowRect;
          else
          {
            int before = intoRect.Height/2;
            int after = intoRect.Height - before;
            beforeRect = Rectangle.FromLTRB(beforeRect.Left, beforeRect.Top, beforeRect.Right,
              beforeRect.Bottom + before);
            afterRect = Rectangle.FromLTRB(afterRect.Left, afterRect.Top - after, afterRect.Right, afterRect.Bottom);
          }
        }
        intoRect = Rectangle.Empty;
      }

      myDragLocation = RelativeLocation.Undefined;
      DragDropEffects responseEffects = DragDropEffects.None;
      if (beforeRect.Contains(hitInfo.MousePoint))
      {
        myDragLocation = RelativeLocation.Before;
        responseEffects = response.BeforeEffects;
      }
      else if (afterRect.Contains(hitInfo.MousePoint))
      {
        myDragLocation = RelativeLocation.After;
        responseEffects = response.AfterEffects;
      }
      else if (intoRect.Contains(hitInfo.MousePoint))
      {
        myDragLocation = RelativeLocation.Into;
        responseEffects = response.IntoEffects;
      }
      return responseEffects;
    }

    /// <summary>
    /// Both scroll helpers move one row and stop at the first and last visible node.
    /// </summary>
    private void DragScrollUp()
    {
      if (TopVisibleNodeIndex > 0)
      {
        TopVisibleNodeIndex--;
      }
    }

    private void DragScrollDown()
    {
      if (TopVisibleNodeIndex < VisibleNodesCount - 1)
      {
        TopVisibleNodeIndex++;
      }
    }

    /// <summary>
    /// The zone is recomputed at the drop point, so the controller gets the anchor and location of
    /// where the item was actually dropped. The anchor is then cleared so no feedback remains.
    /// </summary>
    protected override void OnDragDrop(DragEventArgs drgevent)
    {
      if (!myController.DragDropSupported) return;
      var controllerWithDragAndDrop = myController as ITreeViewControllerWithDragAndDrop;
      if (controllerWithDragAndDrop != null)
      {
        CalculateDragZone(drgevent, controllerWithDragAndDrop);
        ExecuteWithGuard("OnDragDrop", () =>
          {
            controllerWithDragAndDrop.DragDrop(myDragAnchor, myDragLocation, drgevent);
            Invalidate();
          });
      }
      myDragAnchor = null;
    }

    public event EventHandler<ContextMenuEventArgs> ContextMenuRequested;

    #endregion

    #region Paint

    /// <summary>
    /// Nothing is painted during update batches. Otherwise the focus rectangle is reset, the cells
    /// collect it while drawing, and it and the drag feedback are drawn over the base paint.
    /// </summary>
    protected override void OnPaint(PaintEventArgs args)
    {
      try
      {
        if (!Updating)
        {
          myDrawFocusRectangle = Rectangle.Empty;
          base.OnPaint(args);
          OnPaintFocusRectangle(args);
          OnPaintDragDrop(args);
        }
      } catch (Exception exception)
      {
        Logger.LogException(exception);
      }
    }

    protected virtual void OnPaintFocusRectangle(PaintEventArgs args)
    {
      if (myDrawFocusRectangle == Rectangle.Empty)
        return;
      ControlPaint.DrawFocusRectangle(args.Graphics, myDrawFocusRectangle);
    }

    /// <summary>
    /// For Into, it outlines the union of every cell's text bounds. For Before or After, it draws a
    /// two-pixel line from the end of the indent to the row's right edge along the top or bottom of
    /// the row.
    /// </summary>
    protected virtual void OnPaintDragDrop(PaintEventArgs args)
    {
      if (myDragAnchor == null || myDragLocation == RelativeLocation.Undefined)
        return;
      RowInfo rowInfo = ViewInfo.RowsInfo[myDragAnchor];
      if (rowInfo == null)
        return;
      var viewNode = (TreeModelViewNode) rowInfo.Node;
      if (myDragLocation == RelativeLocation.Into)
      {
        using (var pen = new Pen(SystemColors.Highlight, 1.0f))
        {
          RenderParams @params = GetRenderParams(viewNode);
          Rectangle r = Rectangle.Empty;
          foreach (CellInfo cell in rowInfo.Cells)
          {
            object value = viewNode.GetCellValue((TreeModelViewColumn) cell.Column);
            ICellRenderer renderer = value == null ? null : myCellRenderers[value.GetType()];
            Rectangle bounds = CustomCellBounds(cell);
            Rectangle s = renderer == null ? bounds : renderer.GetTextBounds(args.Graphics, bounds, value, @params);
            r = r.IsEmpty ? s : Rectangle.Union(r, s);
          }
          args.Graphics.DrawRectangle(pen, r);
        }
      }
      else
      {
        int y = myDragLocation == RelativeLocation.Before ? rowInfo.Bounds.Top - 1 : rowInfo.Bounds.Bottom - 1;

        using (var pen = new Pen(SystemColors.Highlight, 1.0f))
        {
          int x = rowInfo.IndentInfo.Bounds.Right;
          args.Graphics.DrawLine(pen, x, y, rowInfo.Bounds.Right, y);
          args.Graphics.DrawLine(pen, x, y + 1, rowInfo.Bounds.Right, y + 1);
        }
      }
    }

    /// <summary>
    /// Builds a cell layout for the node and column to ask the renderer where its text lies.
    /// Returns an empty rectangle when the value has no renderer.
    /// </summary>
    public virtual Rectangle GetNodeTextBounds(TreeModelViewNode node, TreeModelViewColumn column)
    {
      object value = node.GetCellValue(column);
      ICellRenderer renderer = value == null ? null : myCellRenderers[value.GetType()];
      if (renderer == null)
        return Rectangle.Empty;
      RenderParams @params = GetRenderParams(node);
      CellInfo cellInfo = ViewInfo.CreateCellInfo(ViewInfo.ColumnsInfo[column], ViewInfo.RowsInfo[node]);
      cellInfo.EditorViewInfo = CreateColumnEditViewInfo(column);
      using (IGraphicsContainer graphicsContainer = GraphicsContainer.FromGraphicsOrControl(ViewInfo.GInfo.Graphics, this))
        return renderer.GetTextBounds(graphicsContainer.Graphics, CustomCellBounds(cellInfo), value, @params);
    }

    /// <summary>
    /// Chooses active or inactive selection colors by focus, grays text when disabled, and tells
    /// the renderer which background it will sit on. A custom presenter draws the first visible
    /// column by itself. Otherwise the selection fill covers the text bounds stretched to full
    /// height; for example, in three columns the middle one is filled edge to edge, so the
    /// highlight stays continuous.
    /// </summary>
    protected override void RaiseCustomDrawNodeCell(CustomDrawNodeCellEventArgs e)
    {
      var viewNode = (TreeModelViewNode) e.Node;
      TreeModelNode modelNode = viewNode.ToModel();
      AppearanceObject selectionColors = HasFocus ? Appearance.SelectedRow : Appearance.HideSelectionRow;
      RenderParams @params = GetRenderParams(viewNode);
      Rectangle cellBounds = CustomCellBounds(ViewInfo.RowsInfo[viewNode][e.Column]);
      if (!Enabled)
      {
        @params.OverrideForegroundColor = SystemColors.GrayText;
      }
      else if (viewNode.Selected)
      {
        if (selectionColors.Options.UseForeColor)
          @params.OverrideForegroundColor = selectionColors.ForeColor;
      }
      @params.ExpectedBackgroundColorHint = viewNode.Selected ? selectionColors.BackColor : Appearance.Row.BackColor;
      @params.ExpectedBackgroundColorHintMode = ExpectedBackgroundColorHintMode.Replace;
      ICustomModelNodePresenter custom = myCustomPresenters[modelNode.DataValue.GetType()];
      Graphics graphics = e.Graphics;
      if (custom != null && e.Column.VisibleIndex == 0)
      {
        if (viewNode.Selected)
          custom.DrawSelection(graphics, cellBounds, modelNode, viewNode, selectionColors.GetBackColor(), @params);
        custom.Draw(graphics, cellBounds, modelNode, viewNode, @params);
        e.Handled = true;
        return;
      }
      object value = viewNode.GetCellValue((TreeModelViewColumn) e.Column);
      ICellRenderer renderer = value == null ? null : myCellRenderers[value.GetType()];
      if (renderer == null)
      {
        base.RaiseCustomDrawNodeCell(e);
        return;
      }
      Rectangle textBounds = renderer.GetTextBounds(graphics, cellBounds, value, @params);
      textBounds = Rects.FromLtrbNonnegative(textBounds.Left, cellBounds.Top, textBounds.Right, cellBounds.Bottom);
      if (e.Column.VisibleIndex < VisibleColumnCount - 1) 
        textBounds = Rectangle.FromLTRB(textBounds.Left, textBounds.Top, cellBounds.Right, textBounds.Bottom);
      if (e.Column.VisibleIndex > 0)
        textBounds = Rectangle.FromLTRB(cellBounds.Left, textBounds.Top, textBounds.Right, textBounds.Bottom);
      Appearance.Empty.FillRectangle(e.Cache, cellBounds);
      if (viewNode.Selected) 
        selectionColors.FillRectangle(e.Cache, textBounds);
      // The focus rectangle is gathered only for the focused row while focus is inside the control
      // and multi-selection is supported. It is clipped to the area being painted.
      if (viewNode.Focused && ContainsFocus && myController.SupportMultiSelection)
      {
        if (myDrawFocusRectangle.IsEmpty)
          myDrawFocusRectangle = textBounds;
        else
          myDrawFocusRectangle = Rectangle.FromLTRB(Math.Min(textBounds.Left, myDrawFocusRectangle.Left), Math.Min(textBounds.Top, myDrawFocusRectangle.Top),
            Math.Max(textBounds.Right, myDrawFocusRectangle.Right), Math.Max(textBounds.Bottom, myDrawFocusRectangle.Bottom));
        myDrawFocusRectangle.Intersect(Rectangle.Truncate(e.Graphics.ClipBounds));
      }
      renderer.Render(graphics, cellBounds, value, @params, !myAnimations.IsEmpty());
      e.Handled = true;
    }

    /// <summary>
    /// With a header renderer, hot and pressed looks are shown only for sortable columns, and a
    /// sort shape is drawn when the column is sorted.
    /// </summary>
    protected override void RaiseCustomDrawColumnHeader(CustomDrawColumnHeaderEventArgs e)
    {
      if (e.Column == null || myColumnHeaderRenderer == null)
      {
        base.RaiseCustomDrawColumnHeader(e);
        return;
      }
      bool hotTrack = e.HotTrack && e.Column.OptionsColumn.AllowSort;
      bool pressed = e.Pressed && e.Column.OptionsColumn.AllowSort;
      myColumnHeaderRenderer.DrawBackground(e.Graphics, e.Bounds, hotTrack, pressed, e.Column.VisibleIndex);
      myColumnHeaderRenderer.DrawCaption(e.Caption, e.Graphics, e.CaptionRect, Appearance.HeaderPanel.Font,
        hotTrack, pressed);
      if (e.Column.SortOrder != SortOrder.None)
        myColumnHeaderRenderer.DrawSortShape(e.Graphics, e.SortShapeRect, hotTrack, pressed,
          e.Column.SortOrder == SortOrder.Ascending);
      e.Handled = true;
    }

    #endregion

    #region Miscellaneous

    /// <summary>
    /// Without controller guarding, the action runs directly. Otherwise it goes through the
    /// reentrancy guard under an id prefixed with "TMV.", and when TryExecute returns false the
    /// action is invoked directly instead.
    /// </summary>
    public void ExecuteWithGuard([Localizable(false)] string id, Action action)
    {
      if (!Controller.GuardActions)
      {
        action();
        return;
      }
      if (!((IUIApplicationSimple)Environment).Threading.ReentrancyGuard.TryExecute("TMV." + id, action))
      {
        action();
      }
    }

    /// <summary>
    /// Hook for derived views that draw cells in a narrower area. Measuring, tooltips, hit-testing
    /// and drawing all go through it.
    /// </summary>
    protected virtual Rectangle CustomCellBounds(CellInfo cellInfo)
    {
      return cellInfo.Bounds;
    }

    /// <summary>
    /// The new column is placed after the currently visible columns.
    /// </summary>
    public TreeModelViewColumn AddColumn()
    {
      var column = (TreeModelViewColumn) Columns.Add();
      column.VisibleIndex = VisibleColumnCount;
      return column;
    }

    #endregion

    #region TreeModelViewInfo

    protected override TreeListViewInfo CreateViewInfo()
    {
      return new TreeModelViewInfo(this);
    }

    /// <summary>
    /// View info that places rows below the quick search box and copies row background to the
    /// indent area when the row is not full-row selected and indents are styled as rows.
    /// </summary>
    protected class TreeModelViewInfo : TreeListViewInfo
    {
      public TreeModelViewInfo(TreeList treeList) : base(treeList)
      {
      }

      private TreeModelView TreeModelView
      {
        get { return (TreeModelView) TreeList; }
      }

      protected override void CalcViewRects()
      {
        CalcColumnTotalWidth();
        ViewRects.Window = TreeModelView.CalculateWindow();
        ViewRects.Client = CalcClientRect(ViewRects.Window);
        ViewRects.ColumnPanel = ViewRects.Client;
        ViewRects.ColumnPanel.Height = ColumnPanelHeight;
        ViewRects.Footer = ViewRects.Client;
        ViewRects.Footer.Y = ViewRects.Client.Bottom - FooterPanelHeight;
        ViewRects.Footer.Height = FooterPanelHeight;
        ViewRects.ClipRectangle = CalcClipRect(ViewRects.Client);
      }

      public override void UpdateRowPaintAppearance(RowInfo ri)
      {
        base.UpdateRowPaintAppearance(ri);
        var tmv = (TreeModelView) TreeList;
        bool fullRowSelect = tmv.FullRowSelect;
        if (!fullRowSelect || !ri.Selected)
        {
          if (TreeList.OptionsView.ShowIndentAsRowStyle)
          {
            ri.IndentInfo.Appearance.BackColor = ri.Appearance.BackColor;
            ri.IndentInfo.Appearance.Options.UseBackColor = true;
          }
        }
      }
    }

    #endregion

    #region TreeModelViewNodeEventArgs and sons

    /// <summary>
    /// Visible is the node's own match; VisibleDescendants counts the visible nodes anywhere below
    /// it. A view node is shown while either is true.
    /// </summary>
    private class TreeModelNodeVisibility
    {
      public TreeModelNodeVisibility(bool visible)
      {
        Visible = visible;
      }

      public bool Visible { get; set; }

      public int VisibleDescendants { get; set; }
    }

    public class TreeModelViewNodeEventArgs : EventArgs
    {
      private readonly TreeModelViewNode myViewNode;

      public TreeModelViewNodeEventArgs(TreeModelViewNode viewNode)
      {
        myViewNode = viewNode;
      }

      public TreeModelViewNode ViewNode
      {
        get { return myViewNode; }
      }
    }

    /// <summary>
    /// TransferFocus tells Navigate handlers whether focus should move to the target. A handler
    /// sets Handled to stop the default expand or toggle behavior.
    /// </summary>
    public class TreeModelViewNavigateEventArgs : TreeModelViewNodeEventArgs
    {
      private readonly bool myTransferFocus;

      public TreeModelViewNavigateEventArgs(TreeModelViewNode viewNode, bool transferFocus)
        : base(viewNode)
      {
        myTransferFocus = transferFocus;
      }

      public bool TransferFocus
      {
        get { return myTransferFocus; }
      }

      public bool Handled { get; set; }
    }

    #endregion
  }
}
