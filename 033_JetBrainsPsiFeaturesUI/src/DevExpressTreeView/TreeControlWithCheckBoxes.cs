/*
 * Adds per-node checkboxes to a tree without storing any check state itself. Whether a node shows
 * a box, and its state, come from the OnGetTreeNodeCheckState handler, and toggles go to the
 * OnToggleTreeNodeCheckState handler. Mouse handlers track a hot node (the pointer is over its
 * box) and a pressed node (the left button went down on its box). A toggle fires only when the
 * button is released over the same box, and Space toggles every selected node that has a box. The
 * nested painter reserves a box-wide strip at the left of the first column, draws the glyph from
 * the hot and pressed state, and moves text and image hit-testing to the right of that strip.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils.Drawing;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.ViewInfo;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.UI;
using Size = System.Drawing.Size;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
    /// <summary> Tree control supporting checkboxes. </summary>
    public class TreeControlWithCheckBoxes : SimpleTreeControl
    {
        public TreeControlWithCheckBoxes(IUIApplication environment)
            : base(environment)
        {
        }

        /// <summary>
        /// myHotNode is the node whose checkbox strip is under the pointer, or null. myPressedNode
        /// is the node whose box took the left button down, and it is kept until the button is
        /// released or focus leaves. The painter reads both fields to choose the glyph state.
        /// </summary>
        private TreeListNode myHotNode, myPressedNode;

        public event GetTreeNodeCheckStateHandler OnGetTreeNodeCheckState;
        public event ToggleTreeNodeCheckStateHandler OnToggleTreeNodeCheckState;

        /// <summary>
        /// With no subscriber, every node reports no checkbox and Unchecked, so the control behaves
        /// like a plain tree.
        /// </summary>
        protected virtual void GetTreeNodeCheckState(DevExpressTreeNode node, out CheckState state, out bool hasCheckBox)
        {
            if (OnGetTreeNodeCheckState != null)
                OnGetTreeNodeCheckState(node, out state, out hasCheckBox);
            else
            {
                state = CheckState.Unchecked;
                hasCheckBox = false;
            }
        }

        /// <summary>
        /// With no subscriber, toggle requests are dropped without any effect.
        /// </summary>
        protected virtual void ToggleTreeNodeCheckState(ICollection<DevExpressTreeNode> nodes)
        {
            if (OnToggleTreeNodeCheckState != null)
                OnToggleTreeNodeCheckState(nodes);
        }

        /// <summary>
        /// Only the flag matters here; the reported state is discarded.
        /// </summary>
        private bool HasCheckBox(DevExpressTreeNode node)
        {
            CheckState state;
            bool has;
            GetTreeNodeCheckState(node, out state, out has);

            return has;
        }

        /// <summary>
        /// Checkbox node bounds (full height of the node cell).
        /// </summary>
        private Rectangle CheckBoxRect(TreeListNode node)
        {
            // Only the first column carries a checkbox. The rectangle is box-wide but spans the
            // full cell height, so clicks above or below the glyph still count as hits. The cast
            // below assumes NodePainter was created by CreateNodePainter.
            CellInfo cell = ViewInfo.RowsInfo[node][Columns[0]];
            Rectangle cellBounds = cell.Bounds;

            Size size = ((TreeControlWithCheckNodePainter)NodePainter).GetCheckBoxSize();

            return new Rectangle(cellBounds.Left, cellBounds.Top, size.Width, cellBounds.Height);
        }

        /// <summary>
        /// Precise checkbox node bounds (height is center vertically in node rect).
        /// </summary>
        private Rectangle CheckBoxRectPrecise(TreeListNode node)
        {
            CellInfo cell = ViewInfo.RowsInfo[node][Columns[0]];
            Rectangle cellBounds = cell.Bounds;

            Size size = ((TreeControlWithCheckNodePainter) NodePainter).GetCheckBoxSize();

            // Centres the glyph vertically. For example, a cell with top 100 and height 20 and a
            // box 13 high gives a top of 100 + 7/2 = 103, because integer division drops the half.
            return new Rectangle(cellBounds.Left, cellBounds.Top + (cellBounds.Height - size.Height) / 2, size.Width, size.Height);
        }

        private TreeListNode IsOverCheckBox(Point point)
        {
            // Returns the node only when it has a checkbox and the point lies in its full-height
            // strip; otherwise it returns null.
            TreeListHitInfo hit = CalcHitInfo(point);
            if (hit.Node != null && HasCheckBox((DevExpressTreeNode) hit.Node))
                if (CheckBoxRect(hit.Node).Contains(point))
                    return hit.Node;

            return null;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // All selected nodes that have boxes are toggled in one handler call. Nodes without
            // boxes are skipped. Refresh runs even when nothing was toggled.
            if (e.KeyCode == Keys.Space)
            {
                var nodes = new List<DevExpressTreeNode>();
                foreach (DevExpressTreeNode node in Selection)
                {
                    CheckState state;
                    bool has;
                    GetTreeNodeCheckState(node, out state, out has);
                    if (has)
                        nodes.Add(node);
                }
                if (nodes.Count > 0)
                    ToggleTreeNodeCheckState(nodes);

                Refresh();

                e.Handled = true;
            }

            base.OnKeyDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Repaints only when the hovered box changes, so ordinary mouse movement over the tree
            // causes no redraw.
            TreeListNode oldHotNode = myHotNode;
            myHotNode = IsOverCheckBox(new Point(e.X, e.Y));
            if (!ReferenceEquals(myHotNode, oldHotNode))
                Refresh();

            base.OnMouseMove(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // A press outside any box sets this to null, which clears any earlier pressed
                // node.
                myPressedNode = IsOverCheckBox(new Point(e.X, e.Y));
                Refresh();
            }

            base.OnMouseDown(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            // Clears the hot and pressed state when focus leaves, so the glyph does not stay
            // highlighted. The repaint runs only if something was set.
            if (myHotNode != null || myPressedNode != null)
            {
                myHotNode = null;
                myPressedNode = null;
                Refresh();
            }

            base.OnLeave(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && myPressedNode != null)
            {
                // The release must land on the same node's box as the press, so dragging off the
                // box cancels the toggle. The pressed node is cleared either way.
                if (ReferenceEquals(IsOverCheckBox(new Point(e.X, e.Y)), myPressedNode))
                    ToggleTreeNodeCheckState(new[] { (DevExpressTreeNode)myPressedNode });

                myPressedNode = null;

                Refresh();
            }

            base.OnMouseUp(e);
        }

        /// <summary>
        /// The casts in CheckBoxRect and CheckBoxRectPrecise rely on this painter type.
        /// </summary>
        protected override NodePainter CreateNodePainter()
        {
            return new TreeControlWithCheckNodePainter(this, Environment);
        }

        /// <summary>
        /// Node painter drawing checkboxes in front of the node content.
        /// </summary>
        public class TreeControlWithCheckNodePainter : NodePainter
        {
            private readonly TreeControlWithCheckBoxes myTreeList;
            private Size myCheckBoxSize = Size.Empty;

            public TreeControlWithCheckNodePainter(TreeControlWithCheckBoxes treeList, IUIApplication environment)
                : base(treeList, environment)
            {
                myTreeList = treeList;
            }

            #region extensions for proper text and image bounds calculation to point event location

            /// <summary>
            /// Moves the left edge to the strip's right edge and shrinks the width by the strip
            /// width. For example, a cell at x 0 with width 200 and a 16-wide box becomes x 16 with
            /// width 184, so image and text hit tests match where that content is drawn.
            /// </summary>
            private void PatchCellBoundsByCheckBox(DevExpressTreeNode node, ref Rectangle cellBounds)
            {
                if (myTreeList.HasCheckBox(node))
                {
                    Rectangle checkBoxRect =  myTreeList.CheckBoxRect(node);
                    cellBounds = new Rectangle(
                        checkBoxRect.Right, cellBounds.Top, cellBounds.Width - checkBoxRect.Width, cellBounds.Height);
                }
            }

            public override PresentableItemImage ImageHitTest(DevExpressTreeNode node, Rectangle cellBounds, Point pos, out Rectangle imageRect)
            {
                PatchCellBoundsByCheckBox(node, ref cellBounds);
                return base.ImageHitTest(node, cellBounds, pos, out imageRect);
            }

            public override bool TextRectangleHitTest(DevExpressTreeNode node, Rectangle cellBounds, Point pos, out Rectangle textRect)
            {
                PatchCellBoundsByCheckBox(node, ref cellBounds);
                return base.TextRectangleHitTest(node, cellBounds, pos, out textRect);
            }
            #endregion

            /// <summary>
            /// A node with a box is made wider by the box width, so the strip does not squeeze the
            /// content.
            /// </summary>
            public override int GetCellWidth(ITreeCellPresentation cell, Graphics graphics)
            {
                int width = base.GetCellWidth(cell, graphics);
                if (myTreeList.HasCheckBox(cell.Node))
                    width += GetCheckBoxSize().Width;
                return width;
            }

            /// <summary>
            /// The row is made at least as tall as the box, so the glyph is not clipped.
            /// </summary>
            public override int GetCellHeight(ITreeCellPresentation cell, Graphics graphics)
            {
                int height = base.GetCellHeight(cell, graphics);
                if (myTreeList.HasCheckBox(cell.Node))
                    height = Math.Max(height, GetCheckBoxSize().Height);
                return height;
            }

            /// <summary>
            /// The box size is measured once and cached, with Size.Empty meaning not yet measured.
            /// The graphics container is still created and disposed on every call.
            /// </summary>
            public Size GetCheckBoxSize()
            {
                using (IGraphicsContainer graphicsContainer = GraphicsContainer.FromGraphicsOrControl(myTreeList.ViewInfo.GInfo.Graphics, myTreeList))
                {
                    if (myCheckBoxSize == Size.Empty)
                    {
                        var e = new CheckObjectInfoArgs(new DevExpress.Utils.AppearanceObject())
                        {
                            Cache = myTreeList.ViewInfo.GInfo.Cache,
                            CheckStyle = (DevExpress.XtraEditors.Controls.CheckStyles) (-2)
                        };

                        myCheckBoxSize = ObjectPainter.CalcObjectMinBounds(graphicsContainer.Graphics, CheckBoxPainter(), e).Size;
                    }

                    return myCheckBoxSize;
                }
            }

            private static WindowsXPCheckObjectPainter CheckBoxPainter()
            {
                return new WindowsXPCheckObjectPainter();
            }

            /// <summary>
            /// Fills the strip with the row background, draws the glyph in the centred rectangle,
            /// and then passes narrowed bounds to the base painter so the node content starts after
            /// the box.
            /// </summary>
            public override bool Paint(ITreeCellPresentation cell, bool selected, bool focused, CustomDrawNodeCellEventArgs args)
            {
                CheckState checkState;
                bool hasCheckBox;
                myTreeList.GetTreeNodeCheckState(cell.Node, out checkState, out hasCheckBox);

                if (hasCheckBox)
                {
                    Rectangle checkBoxRect = myTreeList.CheckBoxRect(cell.Node);

                    // background
                    using (Brush backBrush = new SolidBrush(RowBackColor(cell.Node)))
                        args.Graphics.FillRectangle(backBrush, checkBoxRect);

                    // glyph
                    {
                        var e = new CheckObjectInfoArgs(new DevExpress.Utils.AppearanceObject())
                        {
                            Cache = myTreeList.ViewInfo.GInfo.Cache,
                            CheckStyle = (DevExpress.XtraEditors.Controls.CheckStyles) (-2),
                            CheckState = checkState,                            
                            GlyphRect = myTreeList.CheckBoxRectPrecise(cell.Node),
                            State = ObjectState.Normal
                        };

                        // A node is drawn hot while the pointer is over its box. It is drawn
                        // pressed only while the pointer is still over the box that was pressed.
                        // If the pointer has left every box during a press, the pressed node stays
                        // hot. If the pointer is over a different box, the pressed node is drawn
                        // normal.
                        if (ReferenceEquals(args.Node, myTreeList.myHotNode))
                            e.State |= ObjectState.Hot;
                        if (ReferenceEquals(args.Node, myTreeList.myPressedNode) && ReferenceEquals(myTreeList.myHotNode, myTreeList.myPressedNode))
                            e.State |= ObjectState.Pressed;
                        if (ReferenceEquals(args.Node, myTreeList.myPressedNode) && myTreeList.myHotNode == null)
                            e.State |= ObjectState.Hot;

                        if (!cell.Node.DevExpressTreeControl.Enabled)
                            e.State |= ObjectState.Disabled;

                        ObjectPainter.DrawObject(args.Cache, CheckBoxPainter(), e);
                    }

                    // The new bounds run from the strip's right edge to the original right edge,
                    // with the original top and height.
                    int x = checkBoxRect.Right;
                    int y = args.Bounds.Top;
                    int width = args.Bounds.Right - checkBoxRect.Right;
                    Rectangle newBounds = new Rectangle(x, y, width, args.Bounds.Height);
                    args = new CustomDrawNodeCellEventArgs(args.Cache, newBounds, args.Appearance, args.EditPainter, args.Column, args.Node, args.EditViewInfo, args.Focused);
                }

                return base.Paint(cell, selected, focused, args);
            }
        }
    }
}
