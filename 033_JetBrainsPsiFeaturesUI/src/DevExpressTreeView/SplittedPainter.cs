/*
 * Paints the caption of a SplittedPanel: a band in the tool-strip middle colour, a shadow line
 * along the bottom, and the panel's presentable item drawn with ellipsis trimming. Drawing and
 * measuring both need an owner with an icon manager. Without one, nothing is drawn and the height
 * is a fixed 16.
 */
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils.Drawing;
using JetBrains.Application.UI.Utils;
using JetBrains.UI.Controls.Utils;
using JetBrains.UI;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  internal class SplittedPainter : GroupObjectPainter
  {
    private readonly SplittedPanel myPanel;
    private readonly ProfessionalColorTable myColorTable = new VsSpecialColorTable();

    public SplittedPainter(SplittedPanel panel) : base(panel)
    {
      myPanel = panel;
    }

    protected override void DrawCaption(GroupObjectInfoArgs info)
    {
      if (myPanel.Owner == null || myPanel.Owner.ThemedIconManager == null)
        return;

      var @params = CreateRenderParams();

      Rectangle oldCaptionBounds = info.CaptionBounds;
      var captionBounds = oldCaptionBounds;
      Graphics g = info.Graphics;

      if (captionBounds.IsEmpty)
        return;

      using (Brush brush = new SolidBrush(myColorTable.ToolStripGradientMiddle))
        g.FillRectangle(brush, captionBounds);
      g.DrawLine(System.Drawing.SystemPens.ButtonShadow, captionBounds.Left, captionBounds.Bottom - 1, captionBounds.Right - 1, captionBounds.Bottom - 1);

      {
        // The item is inset by 2 on the left, right and top and by 3 on the bottom. For example, a
        // caption 100x20 gives 96x15.
        var newCaptionBounds = new Rectangle(oldCaptionBounds.Left + 2, oldCaptionBounds.Top + 2, oldCaptionBounds.Width - 4, oldCaptionBounds.Height - 5);
        PresentableItemRenderer.Render(g, myPanel.PresentableItem, newCaptionBounds, @params, myPanel.Owner.ThemedIconManager, JetBrains.Application.UI.Icons.RasterizationResolution.Default);
      }
    }

    private RenderParams CreateRenderParams()
    {
      return new RenderParams()
      {
        Font = myPanel.Font,
        Trimming = StringTrimming.EllipsisCharacter
      };
    }

    protected override int CalcCaptionContentHeight(GroupObjectInfoArgs info)
    {
      if (myPanel.Owner == null || myPanel.Owner.ThemedIconManager == null)
        return 16;

      Graphics g = info.Graphics;
      var @params = CreateRenderParams();

      int captionHeight = PresentableItemRenderer.Measure(g, myPanel.PresentableItem, @params, myPanel.Owner.ThemedIconManager, JetBrains.Application.UI.Icons.RasterizationResolution.Default).Height;
      // A zero height stays zero, so an empty caption takes no space. Otherwise 5 is added to
      // match the 5 pixels the draw rectangle trims; for example, 16 becomes 21.
      if (captionHeight == 0) return 0;

      return captionHeight + 5;
    }
  }
}
