// Stand-in for the IDE platform's windowless controls (JetBrains.Application.UI.Controls.IWindowlessControl): a piece
// of UI that measures and paints itself on a given graphics, such as a tooltip's text.
using System.Drawing;

namespace JetBrains.Application.UI.Controls
{
  public interface IWindowlessControl
  {
    Size GetDesiredSize(Graphics graphics);
    void Paint(Graphics graphics, Rectangle bounds);
  }
}
