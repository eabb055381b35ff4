// Stand-in for the yFiles item kinds (yWorks.yFiles.UI.Model.GraphItemTypes): flags naming kinds of graph items, in
// both spellings the code uses.
using System;
using yWorks.Canvas.Model;

namespace yWorks.yFiles.UI.Model
{
  [Flags]
  public enum GraphItemTypes
  {
    None = 0, NONE = None,
    Node = 1, NODE = Node,
    Edge = 2, EDGE = Edge,
    NodeLabel = 4,
    EdgeLabel = 8,
    Label = NodeLabel | EdgeLabel, LABEL = Label,
    Port = 16,
    Bend = 32, BEND = Bend,
    All = Node | Edge | Label | Port | Bend, ALL = All
  }

  public static class GraphItemTypesEx
  {
    /// <summary>Whether the item is of one of the kinds.</summary>
    public static bool Is(this GraphItemTypes types, IModelItem item)
    {
      switch (item)
      {
        case INode _: return (types & GraphItemTypes.Node) != 0;
        case IEdge _: return (types & GraphItemTypes.Edge) != 0;
        case ILabel label: return (types & (label.Owner is INode ? GraphItemTypes.NodeLabel : GraphItemTypes.EdgeLabel)) != 0;
        case IPort _: return (types & GraphItemTypes.Port) != 0;
        case IBend _: return (types & GraphItemTypes.Bend) != 0;
        default: return false;
      }
    }
  }
}
