/*
 * Defines how tree view column headers are painted: the background, caption and sort indicator are
 * drawn by separate calls into given bounds, each receiving the mouse-over and pressed state.
 */
#pragma warning disable 1591

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  public interface ITreeViewColumnHeaderRenderer
  {
    void ApplyColorScheme(TreeModelViewColorScheme colorScheme);

    void DrawBackground(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, bool mouseOver, bool pressed, int columnIndex);
    void DrawCaption(string caption, System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, System.Drawing.Font font, bool mouseOver, bool pressed);
    void DrawSortShape(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, bool mouseOver, bool pressed, bool ascending);
  }
}
