// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.IThreading, ShellThreading): the
// threading services of the shell: its task host (ShellLocks is one) and its reentrancy guard.
using JetBrains.Application.Threading.Tasks;
using JetBrains.Threading;

namespace JetBrains.Application.Threading
{
  public interface IThreading
  {
    ITaskHost Tasks { get; }
    ReentrancyGuard ReentrancyGuard { get; }
  }

  public class ShellThreading : IThreading
  {
    public ITaskHost Tasks { get; } = new TaskHost();
    public ReentrancyGuard ReentrancyGuard { get; } = new ReentrancyGuard();
  }
}
