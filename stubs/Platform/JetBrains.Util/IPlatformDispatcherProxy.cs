// Stand-in for the IDE host's UI dispatcher abstraction (JetBrains.Util.IPlatformDispatcherProxy): queues work to
// the thread of a window.
using System;

namespace JetBrains.Util
{
  public interface IPlatformDispatcherProxy
  {
    void EnqueueTask(Action action);
  }
}
