// Stand-in for the IDE's shell (JetBrains.ReSharper.Resources.Shell.Shell, ReadLockCookie): the process-wide component
// container with its locks, and read-lock cookies. Plain: the host sets Shell.Instance to the shell it makes; a read
// lock is the shell locks' one lock.
using System;
using JetBrains.Application.Components;
using JetBrains.Application.Threading;

namespace JetBrains.ReSharper.Resources.Shell
{
  public class Shell : ComponentContainer
  {
    public Shell(IShellLocks locks)
    {
      Locks = locks;
      Register(locks);
    }

    /// <summary>The running shell; set by the host.</summary>
    public static Shell Instance { get; set; } = new Shell(new ShellLocks());

    public IShellLocks Locks { get; }

    /// <summary>What runs work on the main thread: the locks.</summary>
    public IShellLocks Invocator => Locks;

    /// <summary>The shell's components: the shell itself.</summary>
    public Shell Components => this;
  }

  public sealed class ReadLockCookie : IDisposable
  {
    private readonly IDisposable myLock;

    private ReadLockCookie(IDisposable @lock)
    {
      myLock = @lock;
    }

    public static ReadLockCookie Create() => new ReadLockCookie(Shell.Instance.Locks.UsingReadLock());

    public static void Execute(Action action)
    {
      using (Create()) action();
    }

    public void Dispose() => myLock.Dispose();
  }
}
