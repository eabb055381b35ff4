// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop.Eventing): the managed
// callback object that the runtime calls with each debug event, for the given handler. Plain: no runtime stands
// behind the stand-in to call it back, so the handler is never called.
using System;

namespace JetBrains.Debugger.CorApi.ComInterop.Eventing
{
  public class CorManagedCallback : ICorDebugManagedCallback
  {
    public CorManagedCallback(Func<ManagedCallbackType, CorEventArgs, int> handler)
    {
    }
  }
}
