// Stand-in for the IDE platform's threading (JetBrains.Application.Threading.TryReadLockCookie): the read lock taken
// for a while, if it can be had. Plain: the one lock of ShellLocks is always had.
using System;

namespace JetBrains.Application.Threading
{
  /// <summary>A read lock taken for a while, if it can be had.</summary>
  public sealed class TryReadLockCookie : IDisposable
  {
    private readonly IDisposable myLock;

    private TryReadLockCookie(IDisposable @lock)
    {
      myLock = @lock;
    }

    public static TryReadLockCookie Create(Progress.IProgressIndicator progress, IShellLocks locks, Func<bool> interrupt, bool synchronous = true) =>
      new TryReadLockCookie(locks.UsingReadLock());

    public void Dispose() => myLock.Dispose();
  }
}
