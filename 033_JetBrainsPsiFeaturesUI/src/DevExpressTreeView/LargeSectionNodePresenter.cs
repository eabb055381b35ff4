/*
 * Measure and Draw share one path: both take the presentable item from the node's model column and
 * render it with the same enlarged bold parameters, so the measured height and the drawn text
 * agree. Measure adds the margins to the renderer's height, and Draw takes them off the row bounds
 * again before placing the text. A row with no presentable item measures as empty and draws
 * nothing. Selection is painted as a plain fill.
 */
using System;
using System.Drawing;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.Icons;
using JetBrains.Application.UI.TreeModels;
using JetBrains.UI;
using JetBrains.UI.Controls.Utils;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  /// <summary>
  /// Draws a section heading row: the node's caption in a bold font half as large again, on a band of the toolbar
  /// colour, with 4 pixels of room above and below.
  /// </summary>
  public class LargeSectionNodePresenter : ICustomModelNodePresenter
  {
    private const int VerticalMargin = 4;
    /// <summary>
    /// One colour table shared by all instances; the band colour is read from it on every draw.
    /// </summary>
    private static readonly JetBrains.Application.UI.Utils.VsSpecialColorTable ourTable = new JetBrains.Application.UI.Utils.VsSpecialColorTable();
    private readonly IUIApplication myEnvironment;

    public LargeSectionNodePresenter(IUIApplication environment)
    {
      myEnvironment = environment;
    }

    private static IPresentableItem GetPresentableItem(TreeModelViewNode viewNode)
    {
      // The cast throws if the node's view is not a TreeModelPresentableView, and a cell value of
      // any other type yields null.
      return viewNode.GetCellValue(((TreeModelPresentableView) viewNode.TreeModelView).ModelColumn) as IPresentableItem;
    }

    private static RenderParams SectionParams(RenderParams renderParams)
    {
      // The enlarged font is set on the clone, not on the parameters passed in.
      var large = renderParams.Clone();
      var font = renderParams.GetFont();
      // Example: a 9-point font becomes 13.5-point bold.
      large.Font = new Font(font.FontFamily, font.Size * 1.5f, FontStyle.Bold);
      large.FontStyle = FontStyle.Bold;
      return large;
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

      var size = PresentableItemRenderer.Measure(g, presentableItem, SectionParams(renderParams), myEnvironment.Theming,
        RasterizationResolution.Default);
      // Example: text measuring 120 by 20 gives a row of 120 by 28.
      return new Size(size.Width, size.Height + 2 * VerticalMargin);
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

      // The band leaves one pixel unfilled at the top and the bottom, so the row's background
      // shows above and below it.
      using (var brush = new SolidBrush(ourTable.ToolStripGradientMiddle))
        g.FillRectangle(brush, new Rectangle(bounds.Left, bounds.Top + 1, bounds.Width, bounds.Height - 2));
      // Text sits 2 pixels in from the left and VerticalMargin in from the top and bottom; for 200
      // by 28 bounds at (0,0) this gives (2,4), sized 198 by 20.
      var textBounds = new Rectangle(bounds.Left + 2, bounds.Top + VerticalMargin, bounds.Width - 2, bounds.Height - 2 * VerticalMargin);
      PresentableItemRenderer.Render(g, presentableItem, textBounds, SectionParams(renderParams), myEnvironment.Theming,
        RasterizationResolution.Default);
    }

    public void DrawSelection(Graphics g, Rectangle bounds, TreeModelNode modelNode, TreeModelViewNode viewNode, Color selectionColor, RenderParams renderParams)
    {
      if (g == null)
        throw new ArgumentNullException(nameof(g));
      if (modelNode == null)
        throw new ArgumentNullException(nameof(modelNode));
      if (viewNode == null)
        throw new ArgumentNullException(nameof(viewNode));

      // Fills the whole row bounds with the selection colour, with no inset and no text.
      using (var brush = new SolidBrush(selectionColor))
        g.FillRectangle(brush, bounds);
    }
  }
}
