/*
 * Paints tree view column headers (background, border, caption and sort arrow) in colours taken
 * from a TreeModelViewColorScheme. In every draw method the pressed colour takes precedence over
 * the hover colour, which takes precedence over the normal colour.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.UI.Options.Helpers;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
    public class TreeViewColumnHeaderRenderer : ITreeViewColumnHeaderRenderer
    {
        TreeModelViewColorScheme myColorScheme = new TreeModelViewColorScheme();

        public void ApplyColorScheme(TreeModelViewColorScheme colorScheme)
        {
            // A null scheme falls back to a default-constructed scheme, so the draw methods never
            // read a null scheme.
            myColorScheme = colorScheme ?? new TreeModelViewColorScheme();
        }

        public void DrawBackground(Graphics graphics, Rectangle bounds, bool mouseOver, bool pressed, int columnIndex)
        {
            Color backgroundColor;
            if (pressed)
                backgroundColor = myColorScheme.ColumnHeaderPressedBackground;
            else if (mouseOver)
                backgroundColor = myColorScheme.ColumnHeaderHoverBackground;
            else
                backgroundColor = myColorScheme.ColumnHeaderBackground;

            using (var brush = new SolidBrush(backgroundColor))
                graphics.FillRectangle(brush, bounds);

            using (var pen = new Pen(myColorScheme.ColumnHeaderBorder))
            {
                // Bottom border, one pixel inside the bounds.
                graphics.DrawLine(pen, bounds.Left, bounds.Bottom - 1, bounds.Right, bounds.Bottom - 1);

                // Separator on the left edge, skipped for the first column so the header has no
                // line at its outer left side.
                if (columnIndex > 0)
                    graphics.DrawLine(pen, bounds.Left, bounds.Top, bounds.Left, bounds.Bottom);
            }
        }

        public void DrawCaption(string caption, Graphics graphics, Rectangle bounds, Font font, bool mouseOver, bool pressed)
        {
            Color foregroundColor;
            if (pressed)
                foregroundColor = myColorScheme.ColumnHeaderPressedForeground;
            else if (mouseOver)
                foregroundColor = myColorScheme.ColumnHeaderHoverForeground;
            else
                foregroundColor = myColorScheme.ColumnHeaderForeground;

            // Single line, vertically centred, and cut with an ellipsis when the caption is wider
            // than the bounds.
            TextRenderer.DrawText(graphics, caption, font, bounds, foregroundColor, TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
        }

        public void DrawSortShape(Graphics graphics, Rectangle bounds, bool mouseOver, bool pressed, bool ascending)
        {
            Color glyphColor;
            if (pressed)
                glyphColor = myColorScheme.ColumnHeaderPressedGlyph;
            else if (mouseOver)
                glyphColor = myColorScheme.ColumnHeaderHoverGlyph;
            else
                glyphColor = myColorScheme.ColumnHeaderGlyph;

            // The width is at most 7 and forced odd so the apex falls on a whole middle pixel.
            // Example: bounds 6 wide give width 5 and middle 2; bounds 20 wide give width 7 and
            // middle 3.
            var width = Math.Min(7, bounds.Width);
            if (width % 2 == 0)
                --width;

            // Height is at most 4 pixels and is centred vertically by the origin offset below.
            var height = Math.Min(4, bounds.Height);

            var middle = width / 2;
            // Polygon points below are relative to this origin: the left edge of the bounds at the
            // vertical centre offset.
            using (Controls.PushOrigin(graphics, new Point(bounds.Left, bounds.Top + (bounds.Height - height) / 2)))
            using (var brush = new SolidBrush(glyphColor))
            using (var pen = new Pen(glyphColor))
            {
                if (ascending)
                {
                    // Both outline and fill are drawn so the triangle's edge pixels are covered as
                    // well as its interior.
                    graphics.DrawPolygon(pen, new[] { new Point(middle, 0), new Point(width - 1, height - 1), new Point(0, height - 1) });
                    graphics.FillPolygon(brush, new[] { new Point(middle, 0), new Point(width - 1, height - 1), new Point(0, height - 1) });
                }
                else
                {
                    graphics.DrawPolygon(pen, new[] { new Point(0, 0), new Point(width - 1, 0), new Point(middle, height - 1) });
                    graphics.FillPolygon(brush, new[] { new Point(0, 0), new Point(width - 1, 0), new Point(middle, height - 1) });
                }
            }
        }
    }
}
