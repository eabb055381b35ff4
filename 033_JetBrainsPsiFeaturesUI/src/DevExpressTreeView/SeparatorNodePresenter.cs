/*
 * Draws a tree row as a separator: a short line on the left, then the row's presentable item
 * indented by 8 pixels, then a line from just past the text to the right edge. Measure, Draw and
 * DrawSelection each get the item through GetPresentableItem. When the cell holds no presentable
 * item, Measure returns an empty size and the two drawing methods draw nothing. The line colour
 * comes from one static color table shared by all instances, and theming comes from the
 * environment passed to the constructor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.Icons;
using JetBrains.Application.UI.TreeModels;
using JetBrains.Application.UI.Utils;
using JetBrains.UI;
using JetBrains.UI.Controls.Utils;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
    public class SeparatorNodePresenter : ICustomModelNodePresenter
    {
        private static readonly VsSpecialColorTable ourTable = new VsSpecialColorTable();
        private readonly IUIApplication myEnvironment;

        public SeparatorNodePresenter(IUIApplication environment)
        {
            myEnvironment = environment;
        }

        /// <summary>
        /// The node's view is cast to TreeModelPresentableView to find the model column, so a view
        /// of any other type throws here. A cell value that isn't an IPresentableItem gives null
        /// instead.
        /// </summary>
        private static IPresentableItem GetPresentableItem(TreeModelViewNode viewNode)
        {
            return viewNode.GetCellValue(((TreeModelPresentableView)viewNode.TreeModelView).ModelColumn) as IPresentableItem;
        }

        public Size Measure(Graphics g, TreeModelNode modelNode, TreeModelViewNode viewNode, RenderParams renderParams)
        {
            if (g == null)
                throw new ArgumentNullException(nameof(g));
            if (modelNode == null)
                throw new ArgumentNullException(nameof(modelNode));
            if (viewNode == null)
                throw new ArgumentNullException(nameof(viewNode));

            var presentableItem = GetPresentableItem(viewNode);
            
            if (presentableItem == null)
                return Size.Empty;

            return PresentableItemRenderer.Measure(g, presentableItem, renderParams, myEnvironment.Theming,
                RasterizationResolution.Default);
        }

        public void Draw(Graphics g, Rectangle bounds, TreeModelNode modelNode, TreeModelViewNode viewNode, RenderParams renderParams)
        {
            if (g == null)
                throw new ArgumentNullException(nameof(g));
            if (modelNode == null)
                throw new ArgumentNullException(nameof(modelNode));
            if (viewNode == null)
                throw new ArgumentNullException(nameof(viewNode));

            var presentableItem = GetPresentableItem(viewNode);
            if (presentableItem == null)
                return;

            // The text area starts 8 pixels in, which leaves room for the 6-pixel leading stub of
            // line plus a 2-pixel gap.
            var newBounds = new Rectangle(bounds.Left + 8, bounds.Top, bounds.Width - 8, bounds.Height);
            using (var pen = new Pen(ourTable.ToolStripGradientMiddle))
            {
                // Both line pieces run at the vertical centre of the row. For example, Top 10 and
                // Height 20 give middle 20.
                var middle = bounds.Top + bounds.Height / 2;
                g.DrawLine(pen, bounds.Left, middle, bounds.Left + 6, middle);

                // This rectangle is used only to find where the text ends, so the trailing line
                // starts 2 pixels after it and doesn't cross the text.
                var r = PresentableItemRenderer.GetRichTextRectangle(g, newBounds, presentableItem, renderParams,
                    myEnvironment.Theming, RasterizationResolution.Default, false);

                g.DrawLine(pen, r.Right + 2, middle, bounds.Right, middle);
            }

            PresentableItemRenderer.Render(g, presentableItem, newBounds, renderParams, myEnvironment.Theming, RasterizationResolution.Default);
        }

        public void DrawSelection(Graphics g, Rectangle bounds, TreeModelNode modelNode, TreeModelViewNode viewNode, Color selectionColor, RenderParams renderParams)
        {
            if (g == null)
                throw new ArgumentNullException(nameof(g));
            if (modelNode == null)
                throw new ArgumentNullException(nameof(modelNode));
            if (viewNode == null)
                throw new ArgumentNullException(nameof(viewNode));

            var presentableItem = GetPresentableItem(viewNode);
            
            if (presentableItem == null)
                return;

            // The fill covers the text width plus twice newBounds.Left. For example, with
            // bounds.Left 0 and a text width of 50, newBounds.Left is 8 and the fill is 66 pixels
            // wide, starting at bounds.X.
            var newBounds = new Rectangle(bounds.Left + 8, bounds.Top, bounds.Width - 8, bounds.Height);
            var textBounds = PresentableItemRenderer.GetTextBounds(g, newBounds, presentableItem, renderParams,
                myEnvironment.Theming, RasterizationResolution.Default);
            using (var brush = new SolidBrush(selectionColor))
                g.FillRectangle(brush, new Rectangle(bounds.X, bounds.Y, textBounds.Width + newBounds.Left * 2, bounds.Height));
        }
    }
}
