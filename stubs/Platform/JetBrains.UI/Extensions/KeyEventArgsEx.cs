// Stand-in for the IDE platform's WinForms extensions (JetBrains.UI.Extensions): whether a key press is the cut,
// copy or paste shortcut (Ctrl+X/C/V, Shift+Delete, Ctrl+Insert, Shift+Insert).
using System.Windows.Forms;

namespace JetBrains.UI.Extensions
{
  public static class KeyEventArgsEx
  {
    public static bool IsCutAction(this KeyEventArgs e) => e.KeyData == (Keys.Control | Keys.X) || e.KeyData == (Keys.Shift | Keys.Delete);
    public static bool IsCopyAction(this KeyEventArgs e) => e.KeyData == (Keys.Control | Keys.C) || e.KeyData == (Keys.Control | Keys.Insert);
    public static bool IsPasteAction(this KeyEventArgs e) => e.KeyData == (Keys.Control | Keys.V) || e.KeyData == (Keys.Shift | Keys.Insert);
  }
}
