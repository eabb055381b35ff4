// Stand-in for the maker's utility library (JetBrains.Util.MessageBox): the IDE's message boxes. Plain: a WinForms
// message box, unless the host put an answerer of its own (a test, an example playing the user) in Handler.
using System;
using System.Windows.Forms;

namespace JetBrains.Util
{
  public static class MessageBox
  {
    /// <summary>Answers a message (text, caption, buttons) in place of the user; null: ask the user.</summary>
    public static Func<string, string, MessageBoxButtons, DialogResult> Handler { get; set; }

    private static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) =>
      Handler != null ? Handler(text, caption, buttons) : System.Windows.Forms.MessageBox.Show(text, caption, buttons, icon);

    public static void ShowError(string text, string caption) => Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);

    public static bool ShowYesNo(string text, string caption) =>
      Show(text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
  }
}
