// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.IThreading, ShellThreading): the
// threading services of the shell: its task host (ShellLocks is one), its reentrancy guard, the UI thread's
// dispatcher, grouping events and work queued for later (plain: it runs at once while its lifetime lives).
using System;
using JetBrains.Application.Threading.Tasks;
using JetBrains.Lifetimes;
using JetBrains.Threading;

namespace JetBrains.Application.Threading
{
  public interface IThreading
  {
    ITaskHost Tasks { get; }
    ReentrancyGuard ReentrancyGuard { get; }
    JetDispatcher Dispatcher { get; }

    /// <summary>Runs the action now, or queues it for the UI thread.</summary>
    void ExecuteOrQueue(string name, Action action);
    GroupingEventHosts GroupingEvents { get; }
  }

  public class ShellThreading : IThreading
  {
    public ITaskHost Tasks { get; } = new TaskHost();
    public ReentrancyGuard ReentrancyGuard { get; } = new ReentrancyGuard();
    public JetDispatcher Dispatcher => myDispatcher ?? (myDispatcher = JetDispatcher.CurrentDispatcher);
    private JetDispatcher myDispatcher;
    public GroupingEventHosts GroupingEvents { get; } = new GroupingEventHosts();

    public void ExecuteOrQueue(string name, Action action) => action();
  }

  public static class ThreadingEx
  {
    /// <summary>Runs the action after the delay; plain: at once, while the lifetime lives.</summary>
    public static void QueueAt(this IThreading threading, Lifetime lifetime, string name, TimeSpan delay, Action action)
    {
      if (lifetime.IsAlive) action();
    }
  }
}
