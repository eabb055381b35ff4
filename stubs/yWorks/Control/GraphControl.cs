// Stand-in for the yFiles WPF graph view (yWorks.yFiles.UI.GraphControl): a WPF control that shows a graph and
// keeps its selection, zoom and viewport values; it draws nothing.
using System.Collections.Generic;
using System.Windows.Controls;
using yWorks.Canvas.Model;
using yWorks.yFiles.UI.Model;

namespace yWorks.yFiles.UI
{
  public class GraphControl : Control
  {
    private IGraph myGraph = new DefaultGraph();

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
    public double Zoom { get; set; } = 1;
    public bool AutoDrag { get; set; }

    public void UpdateContentRect() { }
    public void FitGraphBounds() { }
    public new void InvalidateVisual() => base.InvalidateVisual();
    public void Invalidate() { }
  }

  /// <summary>The selected items of a graph control.</summary>
  public class GraphSelection
  {
    private readonly HashSet<IModelItem> myItems = new HashSet<IModelItem>();
    public IEnumerable<INode> SelectedNodes => Items<INode>();
    public IEnumerable<IEdge> SelectedEdges => Items<IEdge>();
    public bool IsSelected(IModelItem item) => myItems.Contains(item);
    public void SetSelected(IModelItem item, bool selected) { if (selected) myItems.Add(item); else myItems.Remove(item); }
    public void Clear() => myItems.Clear();

    private IEnumerable<T> Items<T>()
    {
      foreach (var item in myItems)
        if (item is T typed) yield return typed;
    }
  }
}
