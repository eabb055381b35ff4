// Stand-in for the yFiles WPF canvas and graph view (yWorks.Canvas.CanvasControl, yWorks.yFiles.UI.GraphControl): a
// WPF control that shows a graph and keeps its selection, input mode, zoom and viewport values. It draws nothing:
// world and view coordinates are the same, the viewport is the graph's bounds, and hit tests look at node layouts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using yWorks.Canvas.Geometry;
using yWorks.Canvas.Geometry.Structs;
using yWorks.Support.Extensions;
using yWorks.Canvas.Input;
using yWorks.Canvas.Model;
using yWorks.yFiles.Layout;
using yWorks.yFiles.UI.Model;

namespace yWorks.Canvas
{
  /// <summary>Something placed on the canvas; <see cref="UserObject"/> is the item it shows.</summary>
  public interface ICanvasObject
  {
    object UserObject { get; }
  }

  public interface ICanvasObjectGroup
  {
  }

  public enum CanvasControlOrder
  {
    CanvasContext
  }

  internal sealed class CanvasObject : ICanvasObject
  {
    public CanvasObject(object userObject) { UserObject = userObject; }
    public object UserObject { get; }
  }

  internal sealed class CanvasObjectGroup : ICanvasObjectGroup
  {
    public List<object> Items { get; } = new List<object>();
  }

  public class CanvasControl : Control
  {
    private readonly CanvasObjectGroup myOverlay = new CanvasObjectGroup();
    private IInputMode myInputMode;
    private double myZoom = 1;
    private PointD myCenter;

    public CanvasControl()
    {
      InputModeContext = new InputModeContext(this);
    }

    /// <summary>A context to make visuals of the canvas in.</summary>
    public yWorks.Canvas.Styles.IRenderContext CreateRenderContext() => new yWorks.Canvas.Drawing.CanvasVisualContext();

    public IInputModeContext InputModeContext { get; }
    public ICanvasObjectGroup Overlay => myOverlay;

    public IInputMode InputMode
    {
      get => myInputMode;
      set
      {
        myInputMode = value;
        value?.Install(InputModeContext);
      }
    }

    public double Zoom
    {
      get => myZoom;
      set
      {
        var old = myZoom;
        myZoom = value;
        ZoomChanged?.Invoke(this, new DependencyPropertyChangedEventArgs(ZoomProperty, old, value));
      }
    }

    public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register("ZoomValue", typeof(double), typeof(CanvasControl));

    public PointD Center
    {
      get => myCenter;
      set
      {
        myCenter = value;
        ViewportChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Viewport)));
      }
    }

    public virtual RectD Viewport => new RectD(myCenter.X - ActualWidth / 2, myCenter.Y - ActualHeight / 2, ActualWidth, ActualHeight);

    public double PanThreshold { get; set; }
    public double ViewPortAnimationBaseDurationFactor { get; set; }
    public bool AnimateScrollCommands { get; set; }
    public bool AutoDrag { get; set; }
    public ScrollBarVisibility HorizontalScrollBarPolicy { get; set; }
    public ScrollBarVisibility VerticalScrollBarPolicy { get; set; }

    public event DependencyPropertyChangedEventHandler ZoomChanged;
    public event PropertyChangedEventHandler ViewportChanged;
    public event EventHandler<Mouse2DEventArgs> Mouse2DMoved;
    public event EventHandler<Mouse2DEventArgs> Mouse2DExited;
    public event EventHandler<Mouse2DEventArgs> Mouse2DClicked;
    public event EventHandler<Mouse2DEventArgs> Mouse2DDragged;
    public event EventHandler<Mouse2DEventArgs> Mouse2DPressed;
    public event EventHandler<Mouse2DEventArgs> Mouse2DReleased;
    public event EventHandler<Mouse2DEventArgs> Mouse2DLostCapture;

    public ICanvasObject Add(object item, CanvasControlOrder order, ICanvasObjectGroup group)
    {
      ((CanvasObjectGroup) group).Items.Add(item);
      return new CanvasObject(item);
    }

    public PointD ToWorldCoordinates(PointD viewPoint) => viewPoint;
    public PointD ToViewCoordinates(PointD worldPoint) => worldPoint;

    public virtual ICanvasObject GetCanvasObject(PointD worldPoint) => null;

    public void Invalidate() => InvalidateVisual();

    public virtual void UpdateContentRect()
    {
    }

    /// <summary>The margins kept around the content.</summary>
    public InsetsD ContentMargins { get; set; }

    public virtual void FitGraphBounds()
    {
    }
  }
}

namespace yWorks.yFiles.UI
{
  using yWorks.Canvas;

  /// <summary>Finds the items at a point of a graph control.</summary>
  public class GraphModelManager
  {
    private readonly GraphControl myControl;

    public GraphModelManager(GraphControl control) { myControl = control; }

    /// <summary>The nodes whose layout holds the point, then the labels of those nodes.</summary>
    public IEnumerator<IModelItem> EnumerateHits(PointD location)
    {
      var nodes = myControl.Graph.Nodes.Where(node => node.Layout.Contains(location)).ToList();
      return nodes.Cast<IModelItem>().Concat(nodes.SelectMany(node => node.Labels)).GetEnumerator();
    }
  }

  public class GraphControl : CanvasControl
  {
    private IGraph myGraph = new DefaultGraph();

    public GraphControl()
    {
      GraphModelManager = new GraphModelManager(this);
    }

    public IGraph Graph
    {
      get => myGraph;
      set
      {
        myGraph = value;
        Selection.Clear();
      }
    }

    public GraphSelection Selection { get; } = new GraphSelection();
    public GraphModelManager GraphModelManager { get; }
    public bool RunOutlierOptimization { get; set; }

    /// <summary>The bounds of the graph's nodes.</summary>
    public override RectD Viewport => myGraph.Nodes.Aggregate(RectD.Empty, (bounds, node) => RectD.Add(bounds, node.Layout.ToRectD()));

    public override ICanvasObject GetCanvasObject(PointD worldPoint)
    {
      using (var hits = GraphModelManager.EnumerateHits(worldPoint))
        return hits.MoveNext() ? new CanvasObject(hits.Current) : null;
    }

    /// <summary>Runs the layout on the graph; the morph is not animated here.</summary>
    public void MorphLayout(ILayouter layouter, TimeSpan duration, EventHandler finished)
    {
      Graph.ApplyLayout(layouter);
      finished?.Invoke(this, EventArgs.Empty);
    }
  }

  /// <summary>Runs a layout on a graph control's graph and tells when it's done (no animation here).</summary>
  public class GraphControlAnimation
  {
    private readonly GraphControl myControl;
    private readonly ILayouter myLayouter;

    public GraphControlAnimation(GraphControl control, ILayouter layouter)
    {
      myControl = control;
      myLayouter = layouter;
    }

    public bool QuietMode { get; set; }
    public TimeSpan Duration { get; set; }
    public InsetsD Insets { get; set; }
    public EventHandler AnimationFinished { get; set; }

    public void Start()
    {
      myControl.Graph.ApplyLayout(myLayouter);
      AnimationFinished?.Invoke(this, EventArgs.Empty);
    }
  }
}
