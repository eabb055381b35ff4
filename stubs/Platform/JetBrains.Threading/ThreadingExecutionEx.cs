// Stand-in for the maker's threading library (the extension JetBrains.Threading…ExecuteOrQueueEx of the IDE's
// threading): main-thread work for a lifetime. Plain, as ShellLocks: it runs at once under the one lock.
using System;
using JetBrains.Application.Threading;
using JetBrains.Lifetimes;

namespace JetBrains.Threading
{
  public static class ThreadingExecutionEx
  {
    /// <summary>Runs the action as main-thread work (see <see cref="IShellLocks.ExecuteOrQueue"/>), while the lifetime
    /// lives.</summary>
    public static void ExecuteOrQueueEx(this IThreading threading, Lifetime lifetime, string name, Action action)
    {
      if (threading is IShellLocks locks) locks.ExecuteOrQueue(lifetime, name, action);
      else if (lifetime.IsAlive) threading.ExecuteOrQueue(name, action);
    }
  }
}
