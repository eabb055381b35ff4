// Stand-in for the IDE platform's text controls (JetBrains.TextControl.ITextControlWindow): the window of an editor:
// the frame it is shown in and whether it has the focus.
using JetBrains.Application.UI.WindowManagement;
using JetBrains.DataFlow;

namespace JetBrains.TextControl
{
  public interface ITextControlWindow
  {
    WindowFrame Frame { get; }

    IProperty<bool> IsFocused { get; }
  }
}
