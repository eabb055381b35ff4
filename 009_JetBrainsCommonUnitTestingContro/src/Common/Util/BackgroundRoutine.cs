using System;
using System.Threading;
using JetBrains.Util;

namespace JetBrains.Common.Util
{
  /// <summary>
  /// A background thread that runs its action each time it is woken up, one run at a time; wake-ups during a run
  /// make one more run. Disposing ends the thread after the current run.
  /// </summary>
  public class BackgroundRoutine : IDisposable
  {
    private readonly Action myAction;
    private readonly AutoResetEvent myWakeUp = new AutoResetEvent(false);
    private volatile bool myDisposed;

    public BackgroundRoutine(string name, Action action)
    {
      myAction = action;
      new Thread(Run) {Name = name, IsBackground = true}.Start();
    }

    public void WakeUp()
    {
      if (!myDisposed) myWakeUp.Set();
    }

    private void Run()
    {
      while (true)
      {
        myWakeUp.WaitOne();
        if (myDisposed) return;
        try
        {
          myAction();
        }
        catch (Exception e)
        {
          Logger.LogException(e);
        }
      }
    }

    public void Dispose()
    {
      myDisposed = true;
      myWakeUp.Set();
    }
  }
}
