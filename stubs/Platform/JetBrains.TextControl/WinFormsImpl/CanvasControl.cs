// Stand-in for the IDE platform's WinForms editor (JetBrains.TextControl.WinFormsImpl.CanvasControl): the control an
// editor draws its text in. Plain: a control that knows its editor.
using System.Windows.Forms;

namespace JetBrains.TextControl.WinFormsImpl
{
  public class CanvasControl : Control
  {
    public CanvasControl(ITextControl textControl)
    {
      TextControl = textControl;
    }

    public ITextControl TextControl { get; }
  }
}
