// Stand-in for the IDE platform's controls (JetBrains.UI.Controls.Utils.ControlUtil): setting a WinForms control's
// bounds.
using System.Drawing;
using System.Windows.Forms;

namespace JetBrains.UI.Controls.Utils
{
  public static class ControlUtil
  {
    public static void SetControlBounds(Control control, Point location, Size size) => control.Bounds = new Rectangle(location, size);
  }
}
