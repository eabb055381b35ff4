// Stand-in for the yFiles input modes (yWorks.Canvas.Input, yWorks.yFiles.UI.Input): how a canvas reacts to mouse and
// keyboard: hover, moving, snapping, reparenting nodes into groups, tool tips. Plain: the modes keep their settings
// and handlers; the host's mouse and keys are not wired to them here.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using yWorks.Canvas.Geometry.Structs;
using yWorks.Canvas.Model;
using yWorks.yFiles.UI.Model;

namespace yWorks.Canvas.Input
{
  /// <summary>
  /// Only None is defined in this stub; the yFiles enum also names the real buttons, such as Left
  /// and Right.
  /// </summary>
  public enum MouseButtons
  {
    None = 0
  }

  public enum MouseEventType
  {
    MouseMoved,
    MouseLeftPressed,
    MouseLeftReleased,
    MouseLeftDragged
  }

  public class Mouse2DEventArgs : EventArgs
  {
    public Mouse2DEventArgs(PointD location, MouseButtons buttons = MouseButtons.None)
    {
      Location = location;
      Buttons = buttons;
    }

    public PointD Location { get; }
    public MouseButtons Buttons { get; }
  }

  /// <summary>Where an input mode works: its canvas, and the modes added to it.</summary>
  public interface IInputModeContext
  {
    CanvasControl Canvas { get; }
    void Add(IInputMode mode);
  }

  internal sealed class InputModeContext : IInputModeContext
  {
    private readonly List<IInputMode> myModes = new List<IInputMode>();

    public InputModeContext(CanvasControl canvas) { Canvas = canvas; }

    public CanvasControl Canvas { get; }

    public void Add(IInputMode mode)
    {
      myModes.Add(mode);
      mode.Install(this);
    }
  }

  public interface IInputMode
  {
    void Install(IInputModeContext context);
  }

  public abstract class AbstractConcurrentInputMode : IInputMode
  {
    public bool Enabled { get; set; } = true;
    public IInputModeContext InputModeContext { get; private set; }
    public CanvasControl Canvas => InputModeContext?.Canvas;

    public virtual void Install(IInputModeContext context) => InputModeContext = context;
  }

  /// <summary>Shows a tool tip for what is under the mouse.</summary>
  public class MouseHoverInputMode : AbstractConcurrentInputMode
  {
    public TimeSpan Duration { get; set; }

    protected virtual void OnShow(PointD location)
    {
    }

    protected virtual void OnHide()
    {
    }

    protected virtual object GetToolTipContent(PointD location) => null;

    protected virtual PointD GetToolTipLocation(PointD location) => location;
  }

  public class MoveInputMode : AbstractConcurrentInputMode
  {
    public bool SingleSelectionOnly { get; set; }
    public bool AllowPositionChange { get; set; }
  }

  public class MarqueeSelectionInputMode : AbstractConcurrentInputMode
  {
  }

  public class MoveViewportInputMode : AbstractConcurrentInputMode
  {
    public MouseEventType StartPanEvent { get; set; }
    public MouseEventType LockPanEvent { get; set; }
    public MouseEventType FinishPanEvent { get; set; }
  }

  public class ItemDraggingFinishedEventArgs : EventArgs
  {
    public ItemDraggingFinishedEventArgs(IInputModeContext context) { Context = context; }
    public IInputModeContext Context { get; }
  }

  public class HandleInputMode : AbstractConcurrentInputMode
  {
    /// <summary>
    /// Nothing in this stub raises DragFinished, so its handlers never run, whereas yFiles raises
    /// it when dragging a handle ends.
    /// </summary>
    public event EventHandler<ItemDraggingFinishedEventArgs> DragFinished;
  }

  public class QueryItemToolTipEventArgs<T> : EventArgs
  {
    public QueryItemToolTipEventArgs(T item) { Item = item; }

    public T Item { get; }
    public object ToolTip { get; set; }
    public bool Handled { get; set; }
  }

  /// <summary>Calls handlers for key gestures.</summary>
  public class KeyEventRecognizer
  {
    private readonly List<KeyValuePair<KeyGesture, EventHandler>> myHandlers = new List<KeyValuePair<KeyGesture, EventHandler>>();

    /// <summary>
    /// Gestures and handlers are only stored here and are never invoked, unlike yFiles, which calls
    /// the handler when its gesture is pressed.
    /// </summary>
    public void AddHandler(KeyGesture gesture, EventHandler handler) => myHandlers.Add(new KeyValuePair<KeyGesture, EventHandler>(gesture, handler));
  }

  [Flags]
  public enum InputModeSnapTypes
  {
    SNAP_TYPE_NONE = 0,
    SNAP_TYPE_GRID = 1,
    SNAP_TYPE_SEGMENTS = 2,
    SNAP_TYPE_SIBLINGS = 4
  }

  public class GridInfo
  {
    public double CellSizeX { get; set; }
    public double CellSizeY { get; set; }
  }

  public class GridVisualCreator
  {
    public GridVisualCreator(GridInfo gridInfo) { GridInfo = gridInfo; }
    public GridInfo GridInfo { get; }
    public bool Visible { get; set; } = true;
  }

  public interface IGridConstraintProvider<T>
  {
  }

  public class GridConstraintProvider<T> : IGridConstraintProvider<T>
  {
    public GridConstraintProvider(GridInfo gridInfo) { GridInfo = gridInfo; }
    public GridInfo GridInfo { get; }
  }
}

namespace yWorks.yFiles.UI.Input
{
  using yWorks.Canvas.Input;

  public class GraphSnapContext
  {
    public bool SnapNodesToSiblings { get; set; }
    public bool SnapNodesToSegments { get; set; }
    public InputModeSnapTypes UsedSnapTypes { get; set; }
    public double SnapDistance { get; set; }
    public IGridConstraintProvider<INode> NodeGridConstraintProvider { get; set; }
    public IGridConstraintProvider<IBend> BendGridConstraintProvider { get; set; }
  }

  /// <summary>Decides which node may be dragged into which group, and moves it there.</summary>
  public class ReparentNodeHandler
  {
    /// <summary>
    /// This is always false in this stub, so no drag counts as a reparent gesture; the yFiles
    /// default answers true while Shift is held.
    /// </summary>
    public virtual bool IsReparentGesture(IInputModeContext context, INode node) => false;

    public virtual bool CanReparent(IInputModeContext context, INode node) => true;

    public virtual bool IsValidParent(IInputModeContext context, INode node, INode newParent) => true;

    /// <summary>Makes the new parent a group holding the node.</summary>
    public virtual void Reparent(IInputModeContext context, INode node, INode newParent)
    {
      var graph = (context?.Canvas as GraphControl)?.Graph;
      graph?.GetGroupedGraph()?.SetParent(node, newParent);
    }
  }

  /// <summary>The input mode of an editable graph: selection, moving, reparenting, tool tips and keys.</summary>
  public class GraphEditorInputMode : AbstractConcurrentInputMode
  {
    private readonly List<IInputMode> myModes = new List<IInputMode>();

    public bool AllowCreateEdge { get; set; } = true;
    public bool AllowAddLabel { get; set; } = true;
    public bool MoveUnselectedItems { get; set; }
    public bool ToolTipEnabled { get; set; }
    public GraphItemTypes ShowHandleItems { get; set; }
    public GraphItemTypes MarqueeSelectableItems { get; set; }
    public GraphItemTypes FocusableItems { get; set; }
    public GraphItemTypes OutlineTestItems { get; set; }
    public System.Windows.Input.Cursor DefaultCursor { get; set; }
    public double AutoScrollMarginThreshold { get; set; }
    public MoveInputMode MoveInputMode { get; set; }
    public MarqueeSelectionInputMode MarqueeSelectionInputMode { get; } = new MarqueeSelectionInputMode();
    public MoveViewportInputMode MoveViewportInputMode { get; } = new MoveViewportInputMode();
    public HandleInputMode HandleInputMode { get; } = new HandleInputMode();
    public KeyEventRecognizer KeyEventRecognizer { get; set; }
    public ReparentNodeHandler ReparentNodeHandler { get; set; }
    public GraphSnapContext SnapContext { get; set; }

    public event EventHandler<QueryItemToolTipEventArgs<IModelItem>> QueryItemToolTip;

    /// <summary>Whether nodes can be dragged into other groups.</summary>
    public bool IsReparentNodeHandlerEnabled { get; set; } = true;

    public MouseHoverInputMode MouseHoverInputMode { get; set; }
    public ConstrainNodeMoveHandler ConstrainNodeMoveHandler { get; } = new ConstrainNodeMoveHandler();
    public DraggingOrthogonalSegmentEditingContext OrthogonalEdgeEditingContext { get; set; }
    public event EventHandler<ItemClickedEventArgs<IModelItem>> ItemDoubleClicked;

    public void Add(IInputMode mode)
    {
      myModes.Add(mode);
      if (InputModeContext != null) mode.Install(InputModeContext);
    }

    public override void Install(IInputModeContext context)
    {
      base.Install(context);
      foreach (var mode in myModes) mode.Install(context);
    }
  }

  public static class InputModeContextEx
  {
    /// <summary>The selection of the context's graph control.</summary>
    public static GraphSelection GetSelection(this IInputModeContext context) => (context.Canvas as GraphControl)?.Selection ?? new GraphSelection();
  }
}

namespace yWorks.Canvas.Input
{
  public class ItemClickedEventArgs<T> : ItemEventArgs<T>
  {
    public ItemClickedEventArgs(T item, PointD location) : base(item)
    {
      Location = location;
    }

    public PointD Location { get; }
    public bool Handled { get; set; }
  }
}

namespace yWorks.yFiles.UI.Input
{
  /// <summary>The editing of an orthogonal edge's segments while dragged; edges here have no bends to clean up.</summary>
  public class DraggingOrthogonalSegmentEditingContext
  {
    protected virtual void CleanUpEdgePath(IGraph graph, IEdge modifiedEdge)
    {
    }
  }

  /// <summary>Keeps moved nodes inside their groups when enabled.</summary>
  public class ConstrainNodeMoveHandler
  {
    public bool Enabled { get; set; }
  }
}
