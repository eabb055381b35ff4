// Stand-in for the maker's threading library (JetBrains.Threading.JetDispatcher): the UI thread's message pump; here
// the WinForms one. The dispatcher of a thread runs work posted to it on that thread (the UI thread's, through its
// WinForms message loop).
using System;
using System.Threading;
using System.Windows.Forms;

namespace JetBrains.Threading
{
  public sealed class JetDispatcher
  {
    [ThreadStatic] private static JetDispatcher ourCurrent;
    private readonly Thread myThread = Thread.CurrentThread;

    public static JetDispatcher CurrentDispatcher => ourCurrent ?? (ourCurrent = new JetDispatcher());

    public static void PumpMessagesOnce() => System.Windows.Forms.Application.DoEvents();

    public bool CheckAccess() => Thread.CurrentThread == myThread;

    public void AssertAccess()
    {
      if (!CheckAccess()) throw new InvalidOperationException("Not on the dispatcher's thread");
    }

    /// <summary>Runs the action later on the dispatcher's thread (called there: through its message loop).</summary>
    public void BeginInvoke(string name, Action action) =>
      (SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext()).Post(_ => action(), null);
  }
}
