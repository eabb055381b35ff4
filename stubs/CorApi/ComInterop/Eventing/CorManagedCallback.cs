// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop.Eventing): the managed
// callback object that the runtime calls; it tags each event with its type and hands it to one handler.
using System;

namespace JetBrains.Debugger.CorApi.ComInterop.Eventing
{
  public class CorManagedCallback : ICorDebugManagedCallback
  {
    private readonly Func<ManagedCallbackType, CorEventArgs, int> myHandler;

    public CorManagedCallback(Func<ManagedCallbackType, CorEventArgs, int> handler)
    {
      myHandler = handler;
    }

    /// <summary>Called for every runtime event; returns the handler's HRESULT.</summary>
    public int Dispatch(ManagedCallbackType type, CorEventArgs args)
    {
      args.CallbackType = type;
      return myHandler(type, args);
    }
  }
}
