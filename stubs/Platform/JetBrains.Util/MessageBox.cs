// Stand-in for the IDE platform's message boxes (JetBrains.Util.MessageBox). Plain: nothing is shown; each message is
// kept, in order, and handed to the answerer a host put in Handler (a test, an example playing the user); a question
// is answered by Handler, else by Answer when set, else with its default button (no, without one).
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace JetBrains.Util
{
  public static class MessageBox
  {
    private static readonly List<string> ourShown = new List<string>();

    /// <summary>The answer to a yes/no question, given its text; null for the default button.</summary>
    public static Func<string, bool> Answer { get; set; }

    /// <summary>Answers a message (text, caption, buttons) in place of the user; null: the default answer.</summary>
    public static Func<string, string, MessageBoxButtons, DialogResult> Handler { get; set; }

    /// <summary>"Kind: caption: text" of each message shown.</summary>
    public static IReadOnlyList<string> Shown
    {
      get
      {
        lock (ourShown) return ourShown.ToArray();
      }
    }

    public static bool ShowYesNo(string message, string caption) => ShowYesNo(message, caption, IntPtr.Zero, false);

    public static bool ShowYesNo(string message, string caption, IntPtr owner, bool defaultButton)
    {
      Keep("YesNo", caption, message);
      if (Handler != null) return Handler(message, caption, MessageBoxButtons.YesNo) == DialogResult.Yes;
      return Answer?.Invoke(message) ?? defaultButton;
    }

    public static void ShowError(string message, string caption) => Keep("Error", caption, message);

    public static void ShowInfo(string message, string caption) => Keep("Info", caption, message);

    public static void ShowInfo(string message) => Keep("Info", "", message);

    private static void Keep(string kind, string caption, string message)
    {
      lock (ourShown) ourShown.Add(kind + ": " + caption + ": " + message);
      if (kind != "YesNo") Handler?.Invoke(message, caption, MessageBoxButtons.OK);
    }
  }
}
