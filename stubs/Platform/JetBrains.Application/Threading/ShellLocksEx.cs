// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.ShellLocksEx): running an action under
// the read lock, now or (here also now) queued on the main thread.
using System;

namespace JetBrains.Application.Threading
{
  public static class ShellLocksEx
  {
    public static void ExecuteWithReadLock(this IShellLocks locks, Action action)
    {
      using (locks.UsingReadLock())
        action();
    }

    public static void ExecuteOrQueueReadLock(this IShellLocks locks, string name, Action action) =>
      locks.ExecuteOrQueue(JetBrains.Lifetimes.Lifetime.Eternal, name, () => { using (locks.UsingReadLock()) action(); });

    public static void ExecuteOrQueueReadLock(this IShellLocks locks, JetBrains.Lifetimes.Lifetime lifetime, string name, Action action) =>
      locks.ExecuteOrQueue(lifetime, name, () => { using (locks.UsingReadLock()) action(); });
  }
}
