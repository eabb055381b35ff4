// Stand-in for the IDE platform's threading (what IThreading offers besides its task host, reentrancy guard and
// dispatcher: main-thread work, grouping events). Plain: there is no message loop here, so main-thread
// work runs at once on the calling thread, under the task host's main-thread lock and the reentrancy guard.
using System;
using JetBrains.Application.Threading.Tasks;
using JetBrains.Lifetimes;
using JetBrains.Threading;

namespace JetBrains.Application.Threading
{
  public static class ThreadingEx
  {
    /// <summary>Runs the action as main-thread work: at once, here.</summary>
    public static void ExecuteOrQueue(this IThreading threading, string name, Action action)
    {
      if (threading.Tasks is TaskHost taskHost)
        taskHost.ExecuteOnMainThread(() => threading.ReentrancyGuard.Execute(name, action));
      else
        threading.ReentrancyGuard.Execute(name, action);
    }

    /// <summary>Runs the action as main-thread work outside guarded sections, while the lifetime lives: at once, here.</summary>
    public static void ExecuteOrQueueWhenNotGuarded(this IThreading threading, Lifetime lifetime, string name, Action action)
    {
      if (lifetime.IsAlive) threading.ExecuteOrQueue(name, action);
    }

    /// <summary>An event that fires its Outgoing once, as main-thread work, the interval after a burst of incoming
    /// firings began; the action, if any, runs then too.</summary>
    public static GroupingEvent CreateGroupingEvent(this IThreading threading, Lifetime lifetime, string name, TimeSpan interval, Action action = null) =>
      new GroupingEvent(lifetime, name, interval, threading, action);
  }
}
