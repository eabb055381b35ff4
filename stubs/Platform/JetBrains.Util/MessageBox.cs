// Stand-in for the IDE platform's message boxes (JetBrains.Util.MessageBox): a modal message for the user. Plain: no
// window is shown; the messages are kept, in order.
using System.Collections.Generic;

namespace JetBrains.Util
{
  public static class MessageBox
  {
    private static readonly List<string> ourShown = new List<string>();

    public static IReadOnlyList<string> Shown
    {
      get { lock (ourShown) return ourShown.ToArray(); }
    }

    public static void ShowInfo(string message)
    {
      lock (ourShown) ourShown.Add(message);
    }
  }
}
