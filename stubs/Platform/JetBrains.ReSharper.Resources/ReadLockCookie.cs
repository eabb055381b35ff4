// Stand-in for the IDE platform's read lock (JetBrains.ReSharper.Resources.Shell.ReadLockCookie): held while the
// cookie lives. Plain: nothing here writes the IDE's model, so there is nothing to lock against.
using System;

namespace JetBrains.ReSharper.Resources.Shell
{
  public sealed class ReadLockCookie : IDisposable
  {
    public static ReadLockCookie Create() => new ReadLockCookie();

    public void Dispose()
    {
    }
  }
}
