// Stand-in for the IDE's shell (JetBrains.ReSharper.Resources.Shell.Shell, ReadLockCookie): the running shell with
// its components and locks, and the read lock taken around reading the project model. Plain: the host may set
// Shell.Instance to the shell it makes; the components are the ones registered with it; the read lock is the shell's
// IShellLocks lock when one is registered.
using System;
using JetBrains.Application.Components;
using JetBrains.Application.Threading;

namespace JetBrains.ReSharper.Resources.Shell
{
  public class Shell : ComponentContainer
  {
    private readonly IShellLocks myLocks = new ShellLocks();

    public Shell()
    {
    }

    /// <summary>A shell with the locks, registered as its component.</summary>
    public Shell(IShellLocks locks)
    {
      myLocks = locks;
      Register(locks);
    }

    /// <summary>The running shell; the host may set it.</summary>
    public static Shell Instance { get; set; } = new Shell();

    /// <summary>The registered locks, else the shell's own.</summary>
    public IShellLocks Locks => TryGetComponent<IShellLocks>() ?? myLocks;

    /// <summary>What runs work on the main thread: the locks.</summary>
    public IShellLocks Invocator => Locks;

    /// <summary>The shell's components: the shell itself.</summary>
    public Shell Components => this;

    /// <summary>Whether the shell runs the IDE's own tests; never here.</summary>
    public bool IsTestShell => false;
  }

  public sealed class ReadLockCookie : IDisposable
  {
    private readonly IDisposable myLock;

    private ReadLockCookie(IDisposable @lock) { myLock = @lock; }

    public static ReadLockCookie Create() => new ReadLockCookie(Shell.Instance.TryGetComponent<IShellLocks>()?.UsingReadLock());

    public static void Execute(Action action)
    {
      using (Create()) action();
    }

    public void Dispose() => myLock?.Dispose();

    /// <summary>Runs the action under the read lock, within the shell's reentrancy guard.</summary>
    public static void GuardedExecute(Action action) =>
      Shell.Instance.Locks.ReentrancyGuard.Execute("ReadLockCookie.GuardedExecute", () => Execute(action));
  }
}
