// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.ShellLocksEx): running an action under
// the read or write lock, now or (here also now) queued or delayed on the main thread. Plain, as ShellLocks: there is
// no message loop, so queued and delayed work runs at once under the one lock.
using System;
using JetBrains.Lifetimes;

namespace JetBrains.Application.Threading
{
  public static class ShellLocksEx
  {
    public static void AssertReadAccessAllowed(this IShellLocks locks)
    {
    }

    public static void ExecuteWithReadLock(this IShellLocks locks, Action action)
    {
      using (locks.UsingReadLock())
        action();
    }

    /// <summary>Runs the action under the one lock, which stands for the write lock too.</summary>
    public static void ExecuteWithWriteLock(this IShellLocks locks, Action action) => locks.ExecuteWithReadLock(action);

    public static void ExecuteOrQueueReadLock(this IShellLocks locks, string name, Action action) =>
      locks.ExecuteOrQueue(Lifetime.Eternal, name, () => { using (locks.UsingReadLock()) action(); });

    public static void ExecuteOrQueueReadLock(this IShellLocks locks, Lifetime lifetime, string name, Action action) =>
      locks.ExecuteOrQueue(lifetime, name, action);

    public static void ExecuteOrQueueReadLockEx(this IShellLocks locks, Lifetime lifetime, string name, Action action) =>
      locks.ExecuteOrQueue(lifetime, name, action);

    public static void ExecuteOrQueueReadLockEx(this IShellLocks locks, string name, Action action) =>
      locks.ExecuteOrQueue(Lifetime.Eternal, name, action);

    public static void ExecuteOrQueueEx(this IShellLocks locks, Lifetime lifetime, string name, Action action) =>
      locks.ExecuteOrQueue(lifetime, name, action);

    /// <summary>Runs the action now as main-thread work, while the lifetime lives: no time passes here.</summary>
    public static void QueueAt(this IThreading threading, Lifetime lifetime, string name, TimeSpan delay, Action action) =>
      JetBrains.Threading.ThreadingExecutionEx.ExecuteOrQueueEx(threading, lifetime, name, action);
  }
}
