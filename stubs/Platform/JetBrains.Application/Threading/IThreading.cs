// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.IThreading, ShellThreading): the
// threading services of the shell: its task host (ShellLocks is one), its reentrancy guard, the main thread's
// dispatcher and its grouping events.
using JetBrains.Application.Threading.Tasks;
using JetBrains.Threading;

namespace JetBrains.Application.Threading
{
  public interface IThreading
  {
    ITaskHost Tasks { get; }
    ReentrancyGuard ReentrancyGuard { get; }

    /// <summary>The main thread's dispatcher.</summary>
    ThreadingDispatcher Dispatcher { get; }

    /// <summary>The grouping events, by the thread kind their outgoing firings run in.</summary>
    GroupingEventHosts GroupingEvents { get; }
  }

  public class ShellThreading : IThreading
  {
    public ITaskHost Tasks { get; } = new TaskHost();
    public ReentrancyGuard ReentrancyGuard { get; } = new ReentrancyGuard();
    public ThreadingDispatcher Dispatcher => ThreadingDispatcher.Instance;
    public GroupingEventHosts GroupingEvents => new GroupingEventHosts(this);
  }
}
