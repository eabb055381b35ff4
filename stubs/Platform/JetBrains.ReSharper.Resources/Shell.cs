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
  }

  public static class ReadLockCookie
  {
    public static IDisposable Create() => Shell.Instance.TryGetComponent<IShellLocks>()?.UsingReadLock() ?? new Nothing();

    private sealed class Nothing : IDisposable
    {
      public void Dispose() { }
    }
  }
}
