// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.IThreading): the shell's task host, which
// ShellLocks also is; main-thread work and grouping events.
using System;
using JetBrains.Application.Threading.Tasks;
using JetBrains.Lifetimes;

namespace JetBrains.Application.Threading
{
  public interface IThreading
  {
    ITaskHost Tasks { get; }

    ThreadingDispatcher Dispatcher { get; }

    /// <summary>Runs the action as main-thread work: at once, here.</summary>
    void ExecuteOrQueue(string name, Action action);

    /// <summary>An event that fires its Outgoing once, on the main thread, the interval after a burst of incoming
    /// firings began; the action, if any, runs then too.</summary>
    GroupingEvent CreateGroupingEvent(Lifetime lifetime, string name, TimeSpan interval, Action action = null);
  }
}
