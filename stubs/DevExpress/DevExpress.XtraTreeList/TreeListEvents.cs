// Stand-in for DevExpress XtraTreeList (DevExpress.XtraTreeList): the event arguments and handlers of the tree list.
using System;
using System.Drawing;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList
{
  public delegate void CreateCustomNodeEventHandler(object sender, CreateCustomNodeEventArgs e);
  public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);
  public delegate void NodeEventHandler(object sender, NodeEventArgs e);
  public delegate void BeforeExpandEventHandler(object sender, BeforeExpandEventArgs e);
  public delegate void BeforeCollapseEventHandler(object sender, BeforeCollapseEventArgs e);
  public delegate void CalcNodeHeightEventHandler(object sender, CalcNodeHeightEventArgs e);
  public delegate void CustomDrawNodeCellEventHandler(object sender, CustomDrawNodeCellEventArgs e);
  public delegate void CustomDrawColumnHeaderEventHandler(object sender, CustomDrawColumnHeaderEventArgs e);
  public delegate void CustomDrawNodeImagesEventHandler(object sender, CustomDrawNodeImagesEventArgs e);
  public delegate void GetNodeDisplayValueEventHandler(object sender, GetNodeDisplayValueEventArgs e);
  public delegate void GetCustomNodeCellEditEventHandler(object sender, GetCustomNodeCellEditEventArgs e);
  public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

  public class CreateCustomNodeEventArgs : EventArgs
  {
    public CreateCustomNodeEventArgs(int nodeID, TreeListNodes owner)
    {
      NodeID = nodeID;
      Owner = owner;
    }

    public int NodeID { get; }
    public TreeListNodes Owner { get; }
    public TreeListNode Node { get; set; }
  }

  public class NodeEventArgs : EventArgs
  {
    public NodeEventArgs(TreeListNode node) { Node = node; }
    public TreeListNode Node { get; }
  }

  public class FocusedNodeChangedEventArgs : NodeEventArgs
  {
    public FocusedNodeChangedEventArgs(TreeListNode oldNode, TreeListNode node) : base(node) { OldNode = oldNode; }
    public TreeListNode OldNode { get; }
  }

  public class BeforeExpandEventArgs : NodeEventArgs
  {
    public BeforeExpandEventArgs(TreeListNode node) : base(node) { }
    public bool CanExpand { get; set; } = true;
  }

  public class BeforeCollapseEventArgs : NodeEventArgs
  {
    public BeforeCollapseEventArgs(TreeListNode node) : base(node) { }
    public bool CanCollapse { get; set; } = true;
  }

  public class CalcNodeHeightEventArgs : NodeEventArgs
  {
    public CalcNodeHeightEventArgs(TreeListNode node, int height) : base(node) { NodeHeight = height; }
    public int NodeHeight { get; set; }
  }

  public class CellValueChangedEventArgs : NodeEventArgs
  {
    public CellValueChangedEventArgs(TreeListColumn column, TreeListNode node, object value) : base(node)
    {
      Column = column;
      Value = value;
    }

    public TreeListColumn Column { get; }
    public object Value { get; }
  }

  public class GetNodeDisplayValueEventArgs : NodeEventArgs
  {
    public GetNodeDisplayValueEventArgs(TreeListColumn column, TreeListNode node) : base(node) { Column = column; }
    public TreeListColumn Column { get; }
    public object Value { get; set; }
  }

  public class GetCustomNodeCellEditEventArgs : NodeEventArgs
  {
    public GetCustomNodeCellEditEventArgs(TreeListColumn column, TreeListNode node, RepositoryItem item) : base(node)
    {
      Column = column;
      RepositoryItem = item;
    }

    public TreeListColumn Column { get; }
    public RepositoryItem RepositoryItem { get; set; }
  }

  public class CustomDrawEventArgs : EventArgs
  {
    public CustomDrawEventArgs(GraphicsCache cache, Rectangle bounds, AppearanceObject appearance)
    {
      Cache = cache;
      Bounds = bounds;
      Appearance = appearance;
    }

    public GraphicsCache Cache { get; }
    public Graphics Graphics => Cache.Graphics;
    public Rectangle Bounds { get; }
    public AppearanceObject Appearance { get; }
    public bool Handled { get; set; }
  }

  public class CustomDrawNodeCellEventArgs : CustomDrawEventArgs
  {
    public CustomDrawNodeCellEventArgs(GraphicsCache cache, Rectangle bounds, TreeListNode node, TreeListColumn column,
      AppearanceObject appearance, string cellText, bool focused, bool selected) : base(cache, bounds, appearance)
    {
      Node = node;
      Column = column;
      CellText = cellText;
      Focused = focused;
      Selected = selected;
    }

    /// <summary>The arguments of another cell drawing, moved to other bounds (e.g. past a check box).</summary>
    public CustomDrawNodeCellEventArgs(GraphicsCache cache, Rectangle bounds, AppearanceObject appearance, object editPainter,
      TreeListColumn column, TreeListNode node, object editViewInfo, bool focused)
      : this(cache, bounds, node, column, appearance, node?.GetDisplayText(column), focused, node != null && node.Selected)
    {
      EditPainter = editPainter;
      EditViewInfo = editViewInfo;
    }

    public TreeListNode Node { get; }
    public TreeListColumn Column { get; }
    public object EditPainter { get; }
    public object EditViewInfo { get; }
    public string CellText { get; set; }
    public bool Focused { get; }
    public bool Selected { get; }
  }

  /// <summary>Drawing a node's state and select images; a handler that draws them itself sets Handled.</summary>
  public class CustomDrawNodeImagesEventArgs : CustomDrawEventArgs
  {
    public CustomDrawNodeImagesEventArgs(GraphicsCache cache, TreeListNode node, Rectangle stateRect, Rectangle selectRect)
      : base(cache, Rectangle.Union(stateRect, selectRect), new AppearanceObject())
    {
      Node = node;
      StateRect = stateRect;
      SelectRect = selectRect;
    }

    public TreeListNode Node { get; }
    public Rectangle StateRect { get; }
    public Rectangle SelectRect { get; }
  }

  public class CustomDrawColumnHeaderEventArgs : CustomDrawEventArgs
  {
    public CustomDrawColumnHeaderEventArgs(GraphicsCache cache, Rectangle bounds, TreeListColumn column)
      : base(cache, bounds, new AppearanceObject())
    {
      Column = column;
      // In this stub the caption and sort-shape rectangles are fixed offsets of the header bounds.
      // The caption is inset 3 pixels across and 2 down, and the sort shape is an 8-by-8 square 12
      // pixels in from the right edge. DevExpress instead takes both from the header layout its
      // painter calculates.
      CaptionRect = Rectangle.Inflate(bounds, -3, -2);
      SortShapeRect = column == null || column.SortOrder == System.Windows.Forms.SortOrder.None
        ? Rectangle.Empty
        : new Rectangle(bounds.Right - 12, bounds.Top + (bounds.Height - 8) / 2, 8, 8);
    }

    public TreeListColumn Column { get; }
    public string Caption => Column?.Caption ?? "";
    public Rectangle CaptionRect { get; }
    public Rectangle SortShapeRect { get; }
    public bool HotTrack { get; set; }
    public bool Pressed { get; set; }
  }
}
