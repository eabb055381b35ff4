// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.IThreading, ShellThreading): the
// threading services of the shell: its task host (ShellLocks is one), its reentrancy guard and queued work. Plain: there
// is no message loop, so queued work runs at once; work queued after a delay runs on a timer's thread.
using System;
using System.Threading;
using JetBrains.Application.Threading.Tasks;
using JetBrains.Lifetimes;
using JetBrains.Threading;

namespace JetBrains.Application.Threading
{
  public interface IThreading
  {
    ITaskHost Tasks { get; }
    ReentrancyGuard ReentrancyGuard { get; }

    void ExecuteOrQueue(string name, Action action);

    void QueueAt(Lifetime lifetime, string name, TimeSpan delay, Action action);

    /// <summary>An event that runs the action once a burst of firings has been quiet for the interval.</summary>
    GroupingEvent CreateGroupingEvent(Lifetime lifetime, string name, TimeSpan interval, Action action);
  }

  public class ShellThreading : IThreading
  {
    public ITaskHost Tasks { get; } = new TaskHost();
    public ReentrancyGuard ReentrancyGuard { get; } = new ReentrancyGuard();

    public void ExecuteOrQueue(string name, Action action) => action();

    public void QueueAt(Lifetime lifetime, string name, TimeSpan delay, Action action) => RunAfter(lifetime, delay, action);

    public GroupingEvent CreateGroupingEvent(Lifetime lifetime, string name, TimeSpan interval, Action action) =>
      new GroupingEvent(lifetime, name, interval, action);

    internal static void RunAfter(Lifetime lifetime, TimeSpan delay, Action action)
    {
      if (!lifetime.IsAlive) return;
      Timer timer = null;
      timer = new Timer(_ =>
      {
        timer.Dispose();
        if (lifetime.IsAlive) action();
      });
      timer.Change(delay, Timeout.InfiniteTimeSpan);
    }
  }
}
