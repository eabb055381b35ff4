// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.IThreading, ShellThreading): the
// threading services of the shell: its task host (ShellLocks is one), its reentrancy guard and the main thread's
// dispatcher.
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
  }

  public class ShellThreading : IThreading
  {
    public ITaskHost Tasks { get; } = new TaskHost();
    public ReentrancyGuard ReentrancyGuard { get; } = new ReentrancyGuard();
    public ThreadingDispatcher Dispatcher => ThreadingDispatcher.Instance;
  }
}
