namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using DevExpress.XtraTreeList;
    using JetBrains.Annotations;
    using JetBrains.Application;
    using JetBrains.Application.Icons;
    using JetBrains.Application.UI.Components;
    using JetBrains.Application.UI.Controls.Utils;
    using JetBrains.UI;
    using JetBrains.UI.Controls.TreeView;

    /// <summary>
    /// Draws tree cells by hand: background, a left-to-right run of icons, then rich text, with
    /// selection fill and focus rectangle sized to the measured text rather than the whole cell.
    /// </summary>
    public class NodePainter
    {
        /// <summary>
        /// Gap in pixels between the last icon and the text. Paint, GetCellWidth and the hit tests
        /// all add it only when at least one image exists, so they must stay in step.
        /// </summary>
        private const int ourImageMargin = 2;

        [NotNull]
        private readonly DevExpressTreeControl myTreeControl;

        [NotNull]
        private readonly IUIApplication myEnvironment;

        [NotNull]
        private readonly RenderParams myRenderParams;

        protected RenderParams RenderParams
        {
            get
            {
                // The shared RenderParams takes the tree's current font on every read, so a font
                // change on the control affects the next measure or paint without rebuilding the
                // painter.
                myRenderParams.Font = myTreeControl.Font;
                return myRenderParams;
            }
        }

        public NodePainter([NotNull] DevExpressTreeControl treeControl, [NotNull] IUIApplication environment)
        {
            if (treeControl == null)
                throw new ArgumentNullException("treeControl");
            if (environment == null)
                throw new ArgumentNullException("environment");

            myTreeControl = treeControl;
            myEnvironment = environment;
            myRenderParams = new RenderParams();
        }

        /// <summary>
        /// With full-row selection and a visible row, DevExpress's painted appearance wins;
        /// otherwise a non-empty per-node colour overrides the row default.
        /// </summary>
        public Color RowBackColor([NotNull] DevExpressTreeNode node)
        {
            var background = myTreeControl.Appearance.Row.BackColor;

            // In DevExpress, Indicator, Cell, Row, FocusedCell & FocusedRow
            // are PaintAppearances and allocate GDI handles whether or not
            // we use them. So we explicitly create our own in the event
            // handler to only allocate the GDI handle when we need it.
            // Note that ViewInfo.Rows may return null for groups, if the
            // parent is not expanded. Make sure we have a valid row first!
            var row = myTreeControl.ViewInfo.RowsInfo[node];
            // RowsInfo can return null for a node whose parent is collapsed, so the null check
            // must come before any use of PaintAppearance.
            if (row != null && myTreeControl.FullRowSelect)
            {
                background = row.PaintAppearance.BackColor;
            }
            else
            {
                // Check for a custom color
                Color color = node.RowBackColor;
                if (color != Color.Empty)
                    background = color;
            }

            return background;
        }

        // Return true if we've painted the cell, false to let the cell do the work
        public virtual bool Paint(ITreeCellPresentation cell, bool selected, bool focused,
                                  CustomDrawNodeCellEventArgs args)
        {
            if (cell == null)
                throw new ArgumentNullException("cell");
            if (args == null)
                throw new ArgumentNullException("args");

            Graphics graphics = args.Graphics;
            Rectangle bounds = args.Bounds;
            bool disabled = !cell.Node.DevExpressTreeControl.Enabled;

            // Paint the background. Assume left minus one. Not pretty, but it will do for now.
            Color background = RowBackColor((DevExpressTreeNode) args.Node);
            // The fill starts one pixel left of the cell and is one pixel wider, so the
            // rectangle's right edge stays at bounds.Right.
            using (Brush brush = new SolidBrush(background))
                graphics.FillRectangle(brush, new Rectangle(bounds.Left - 1, bounds.Top, bounds.Width + 1, bounds.Height));

            int left = bounds.Left;

            // Paint the image
            if (cell.Images.Count > 0)
            {
                foreach (var presentableItemImage in cell.Images)
                {
                    // Each icon is centred vertically: a 16px icon in a 20px cell is drawn at Top
                    // + 2.
                    var image = myEnvironment.Theming.Icons[presentableItemImage.Icon].CurrentGdipBitmapScreenDpi;

                    if (disabled)
                    {
                        ControlPaint.DrawImageDisabled(graphics, image, left, bounds.Top + (bounds.Height - image.Height) / 2, background);
                    }
                    else
                    {
                        // Don't scale - the cell height is set by this
                        // DrawImageUnscaled seems to be transparent when c# uses it
                        graphics.DrawImageUnscaled(image, left, bounds.Top + (bounds.Height - image.Height) / 2, image.Width, image.Height);
                    }

                    // Icons sit edge to edge with no gap; the margin is added once after the last
                    // one.
                    left += image.Width;
                }

                left += ourImageMargin;
            }

            // Get the size of the text, and size the text rectangle accordingly
            Size size = cell.GetRichTextSize(graphics, RenderParams);
            // fullTextRect is only as wide as the measured text and is used for the selection fill
            // and focus border, while textRect reaches the cell's right edge for drawing.
            var fullTextRect = new Rectangle(left, bounds.Top, size.Width, bounds.Height);

            // and vertically center the actual text measurement. DrawRichText will left align.
            var textRect = new Rectangle(left, bounds.Top + (bounds.Height - size.Height)/2, bounds.Right - left, size.Height);

            // Colours are reset first because the same RenderParams serves every cell, and
            // selected or disabled overrides from a previous cell would otherwise carry over.
            RenderParams.ResetColors();

            // Must set explicitly before calling Draw as we're not using a GraphicsContainer.
            // Also set an initial backgruond color for subpixel rendering. We *could* just use the
            // value passed to us, but this may be wrong if we're painting selections. To be
            // safe, always pass the default DevExpress control background. This is incorrect
            // for the few times when the TreeView is shown on a non-white background.
            RenderParams.ExpectedBackgroundColorHintMode = ExpectedBackgroundColorHintMode.UseValue;
            // The hint is set before the selection branch, which replaces it with the selection
            // back colour when the row is selected.
            RenderParams.ExpectedBackgroundColorHint = myTreeControl.Appearance.Empty.BackColor;

            // Paint the text and highlighting
            if (disabled)
            {
                // Disabled takes priority over selection: a disabled tree never gets the selection
                // fill.
                RenderParams.OverrideForegroundColor = SystemColors.GrayText;
            }
            else if (selected)
            {
                // We're using DevExpress colours as the default implementation the tree view
                // row will also be using those same colours. We *could* override the base
                // Paint and use the colour passed.
                var appearance = cell.Node.TreeList.HasFocus
                    ? myTreeControl.Appearance.SelectedRow
                    : myTreeControl.Appearance.HideSelectionRow;

                using (Brush brush = new SolidBrush(appearance.BackColor))
                    graphics.FillRectangle(brush, fullTextRect);

                RenderParams.NeutralBackgroundColor = appearance.BackColor;
                RenderParams.NeutralForegroundColor = appearance.ForeColor;
                RenderParams.ExpectedBackgroundColorHint = appearance.BackColor;
            }

            // Drawing uses textRect, centred with the measured height: text 14px high in a 20px
            // cell starts at Top + 3.
            cell.RichText.Draw(graphics, textRect, RenderParams);

            // Border around text (e.g. focused item or lost focus selected item)
            if (focused)
                ControlPaint.DrawFocusRectangle(graphics, new Rectangle(fullTextRect.Left - 1, fullTextRect.Top, fullTextRect.Width + 2, fullTextRect.Height));

            // Always true, so the default cell drawing never runs after this method.
            return true;
        }

        public virtual int GetCellHeight(ITreeCellPresentation cell, Graphics graphics)
        {
            if (cell == null)
                throw new ArgumentNullException("cell");
            if (graphics == null)
                throw new ArgumentNullException("graphics");

            int height;

            Size size = cell.GetRichTextSize(graphics, RenderParams);
            height = size.Height;

            // Find the largest image
            foreach (PresentableItemImage presentableItemImage in cell.Images)
                height = Math.Max(height, myEnvironment.Theming.Icons[presentableItemImage.Icon].MeasureGdip().Height);

            // Height is the taller of the text and the largest icon, plus the image margin even
            // when there are no icons: text 13 and icon 16 give 18.
            return height + ourImageMargin;
        }

        public virtual int GetCellWidth(ITreeCellPresentation cell, Graphics graphics)
        {
            if (cell == null)
                throw new ArgumentNullException("cell");
            if (graphics == null)
                throw new ArgumentNullException("graphics");

            int width;

            // Width is text plus all icon widths plus the margin when icons exist: text 80 and two
            // 16px icons give 114.
            Size size = cell.GetRichTextSize(graphics, RenderParams);
            width = size.Width;

            if (cell.Images.Count > 0)
            {
                width += ourImageMargin;

                foreach (PresentableItemImage presentableItemImage in cell.Images)
                    width += myEnvironment.Theming.Icons[presentableItemImage.Icon].MeasureGdip().Width;
            }

            return width;
        }

        /// <summary>
        /// Walks the icons in the same left-to-right layout as Paint and returns the first whose
        /// centred rectangle contains pos; imageRect is Empty when nothing is hit.
        /// </summary>
        public virtual PresentableItemImage ImageHitTest(DevExpressTreeNode node, Rectangle cellBounds, Point pos, out Rectangle imageRect)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            int left = cellBounds.Left;

            foreach (PresentableItemImage presentableItemImage in node.Images)
            {
                var imageSize = myEnvironment.Theming.Icons[presentableItemImage.Icon].MeasureGdip();

                imageRect = new Rectangle(left, cellBounds.Top + (cellBounds.Height - imageSize.Height) / 2, imageSize.Width, imageSize.Height);
                if (imageRect.Contains(pos))
                    return presentableItemImage;

                left += imageSize.Width;
            }

            imageRect = Rectangle.Empty;
            return null;
        }

        /// <summary>
        /// The hit rectangle covers the full cell height and the measured text width, so clicks
        /// above or below short text still count.
        /// </summary>
        public virtual bool TextRectangleHitTest(DevExpressTreeNode node, Rectangle cellBounds, Point pos, out Rectangle textRect)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            int left = cellBounds.Left;

            if (node.Images.Count > 0)
            {
                foreach (PresentableItemImage presentableItemImage in node.Images)
                    left += myEnvironment.Theming.Icons[presentableItemImage.Icon].MeasureGdip().Width;

                left += ourImageMargin;
            }

            // Measurement uses a screen graphics context because no paint Graphics is available
            // during hit testing.
            using (var container = GraphicsContainer.FromScreen())
            {
                textRect = new Rectangle(left, cellBounds.Top, node.GetRichTextSize(container.Graphics, RenderParams).Width, cellBounds.Height);
            }

            return textRect.Contains(pos);
        }

        /// <summary>
        /// Unlike TextRectangleHitTest, the rectangle is only as tall as the text and centred the
        /// same way Paint draws it.
        /// </summary>
        public virtual bool TextHitTest(DevExpressTreeNode node, Rectangle cellBounds, Point pos, out Rectangle textRect)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            int left = cellBounds.Left;

            if (node.Images.Count > 0)
            {
                foreach (PresentableItemImage presentableItemImage in node.Images)
                    left += myEnvironment.Theming.Icons[presentableItemImage.Icon].MeasureGdip().Width;

                left += ourImageMargin;
            }

            using (var container = GraphicsContainer.FromScreen())
            {
                // Get the size of the text, and size the text rectangle accordingly
                Size size = node.GetRichTextSize(container.Graphics, RenderParams);

                // and vertically center the actual text measurement. DrawRichText will left align.
                textRect = new Rectangle(left, cellBounds.Top + (cellBounds.Height - size.Height) / 2, size.Width, size.Height);
            }

            return textRect.Contains(pos);
        }
    }
}
