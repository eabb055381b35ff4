// Stand-in for the IDE back end's protocol dispatcher (JetBrains.ReSharper.Host.Features.Components.ShellRdDispatcher):
// runs work on the protocol's thread. Plain: there is no protocol thread here, so queued work runs at once, one piece
// at a time.
using System;

namespace JetBrains.ReSharper.Host.Features.Components
{
  public class ShellRdDispatcher
  {
    private readonly object myLock = new object();

    public void Queue(Action action)
    {
      lock (myLock) action();
    }
  }
}
