/*
 * Draws one conflict message as a colored line of text in the lookup window. The constructor picks
 * the text and its color from the conflict's severity. Load lays out the rectangles below the
 * height already used, and Paint then draws the text at that place.
 */
using System.Drawing;
using System.Windows.Forms;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupSessionOptions;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Feature.Services.Lookup;
using TextRenderer = System.Windows.Forms.TextRenderer;

namespace JetBrains.Psi.Features.UIInteractive.Core.CodeCompletion.Lookup
{
  internal class ConflictOptionInfo : OptionInfo
  {
    public ConflictOptionInfo(ConflictOption lookupOption)
    {
      Text = lookupOption.Text;
      TextColor = Color.Khaki;

      // An error turns the default khaki text red; any other severity keeps khaki.
      if (lookupOption.Severity == ConflictSeverity.ERROR)
        TextColor = Color.IndianRed;
    }

    public override void Paint(PaintEventArgs e)
    {
      var bounds = TextRect;

      TextRenderer.DrawText(e.Graphics, Text, Font, bounds.Location, TextColor);
    }

    public override void Load(Graphics graphics, int start, int wholeRectangleHeight, LookupWindowRenderOptions renderOptions)
    {
      // Layout is measured only on the first Load, so later calls keep the cached rectangles even
      // if Text or Font change.
      if (TextRect.IsEmpty)
      {
        var textSize = TextRenderer.MeasureText(Text, Font);
        var textPoint = new Point(start, wholeRectangleHeight + MARGIN);

        var size = textSize + new Size(MARGIN, MARGIN);

        TextRect = new Rectangle(textPoint, size);
        Rect = new Rectangle(start, wholeRectangleHeight, size.Width, size.Height);
      }
    }
  }
}
