// Stand-in for the IDE's shell (JetBrains.ReSharper.Resources.Shell.Shell, ReadLockCookie): the running shell with
// its components, and the read lock taken around reading the project model. Plain: the components are the ones
// registered with it; the read lock is the shell's IShellLocks lock when one is registered.
using System;
using JetBrains.Application.Components;
using JetBrains.Application.Threading;

namespace JetBrains.ReSharper.Resources.Shell
{
  public class Shell : ComponentContainer
  {
    public static Shell Instance { get; } = new Shell();

    /// <summary>Whether the shell runs the IDE's own tests; never here.</summary>
    public bool IsTestShell => false;

    public IComponentContainer Components => this;

    public IShellLocks Locks => GetComponent<IShellLocks>();

    /// <summary>Runs work on the UI thread, one piece at a time.</summary>
    public IThreading Invocator => GetComponent<IThreading>();
  }

  public sealed class ReadLockCookie : IDisposable
  {
    private readonly IDisposable myLock;

    private ReadLockCookie(IDisposable @lock) { myLock = @lock; }

    public static ReadLockCookie Create() => new ReadLockCookie(Shell.Instance.TryGetComponent<IShellLocks>()?.UsingReadLock());

    public void Dispose() => myLock?.Dispose();

    /// <summary>Runs the action under the read lock.</summary>
    public static void Execute(Action action)
    {
      using (Create()) action();
    }

    /// <summary>Runs the action under the read lock, within the shell's reentrancy guard.</summary>
    public static void GuardedExecute(Action action) =>
      Shell.Instance.GetComponent<IThreading>().ReentrancyGuard.Execute("ReadLockCookie.GuardedExecute", () => Execute(action));
  }
}
