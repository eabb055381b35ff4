using System.Windows.Forms;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Keyboard
{
  /// <summary>
  /// Turns a key pressed on the designer view into a designer command.
  /// </summary>
  public interface IDesignerKeyboardService
  {
    void HandleKey(Keys keyCode);
  }
}
