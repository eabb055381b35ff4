// Stand-in for the IDE platform's window management (JetBrains.Application.UI.WindowManagement): the screen
// rectangle of a WinForms control as an anchor, and the conversion of a control's row to an anchor rectangle.
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.CrossFramework;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.WindowManagement
{
  public class WindowAnchoringRect : AnchoringRect
  {
    public WindowAnchoringRect(Lifetime lifetime, Control control, IWindowsHookManager hookManager) : base(lifetime)
    {
      Update(control);
      control.Move += (sender, args) => Update(control);
      control.Resize += (sender, args) => Update(control);
    }

    private void Update(Control control)
    {
      if (!myLifetime.IsAlive) return;
      var screen = control.IsHandleCreated ? control.RectangleToScreen(control.ClientRectangle) : control.ClientRectangle;
      Rectangle.Value = screen.ToAvalonRect96();
    }
  }

  /// <summary>Conversions between the two UI frameworks' geometry.</summary>
  public static class CrossFramework
  {
    public static class SizeAndLength
    {
      public static System.Windows.Rect ToAvalonRect96(System.Drawing.Rectangle rect) => rect.ToAvalonRect96();
    }
  }
}
