// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.IThreading, ShellThreading): the
// threading services of the shell; here, its reentrancy guard.
using JetBrains.Threading;

namespace JetBrains.Application.Threading
{
  public interface IThreading
  {
    ReentrancyGuard ReentrancyGuard { get; }
  }

  public class ShellThreading : IThreading
  {
    public ReentrancyGuard ReentrancyGuard { get; } = new ReentrancyGuard();
  }
}
