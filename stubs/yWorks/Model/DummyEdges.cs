// Stand-in for the yFiles folding's dummy-edge conversion (yWorks.yFiles.UI.Model: DummyEdgeConverter, the folded graph
// and the callbacks a converter gets): how the edges that end in collapsed groups are shown in a folding view. The
// folding views here make their dummy edges themselves (Folding.cs) and ask the converter for each one's appearance; a
// converter keeps its settings and passes the calls it gets to the callbacks.
using System.Collections.Generic;
using yWorks.yFiles.UI.Drawing;

namespace yWorks.yFiles.UI.Model
{
  /// <summary>The graph of a folding view.</summary>
  public interface IFoldedGraph
  {
    IGraph Graph { get; }
  }

  public interface IDummyEdgeCallback
  {
    /// <summary>The dummy edges already between the two ends.</summary>
    IEnumerable<IEdge> FindVirtualEdges(bool sameDirection);
    IEdge CreateEdge(IEdgeStyle style, object tag);
    IEdge DeleteDummyEdge(IEdge dummyEdge);
    /// <summary>Lets an existing dummy edge stand for the master edge too, and returns it.</summary>
    IEdge AddToDummyEdge(IEdge dummyEdge);
  }

  public interface ICreateStyleCallback
  {
    void SetStyle(IEdgeStyle style);
  }

  /// <summary>Shows each master edge that ends in a collapsed group as a dummy edge of the view.</summary>
  public class DummyEdgeConverter : IDummyEdgeConverter
  {
    public IEdgeStyle DummyEdgeStyle { get; set; }

    /// <summary>Whether the dummy edges get an arrow.</summary>
    public bool UseArrow { get; set; } = true;

    public virtual IEdge AddDummyEdge(IDummyEdgeCallback callback, IFoldedGraph foldedGraph, IEdge masterEdge, INode localSourceNode,
      bool sourceDummy, INode localTargetNode, bool targetDummy) =>
      callback.CreateEdge(DummyEdgeStyle, masterEdge.Tag);

    public virtual void CreateDummyEdgeAppearance(ICreateStyleCallback callback, IFoldedGraph foldedGraph, IEdge dummyEdge, IList<IEdge> masterEdges) =>
      CreateInitialStyle(callback, foldedGraph, dummyEdge, masterEdges);

    protected virtual void CreateInitialStyle(ICreateStyleCallback callback, IFoldedGraph foldedGraph, IEdge dummyEdge, IList<IEdge> masterEdges) =>
      callback.SetStyle(CreateEdgeStyle(foldedGraph, dummyEdge, masterEdges));

    protected virtual IEdgeStyle CreateEdgeStyle(IFoldedGraph foldedGraph, IEdge dummyEdge, IList<IEdge> masterEdges) =>
      DummyEdgeStyle ?? (masterEdges.Count > 0 ? masterEdges[0].Style : null);
  }
}
