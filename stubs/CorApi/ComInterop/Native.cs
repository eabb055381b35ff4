// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi): what a call answers when no CLR
// stands behind a native pointer. The raw COM methods of this stand-in return E_NOTIMPL; the factories that
// would load mscoree, mscordbi or dbgshim throw PlatformNotSupportedException.
using System;

namespace JetBrains.Debugger.CorApi.ComInterop
{
  internal static class Native
  {
    public const int NotImplemented = unchecked((int) 0x80004001);

    public static Exception NoRuntime(string what) =>
      new PlatformNotSupportedException(what + " needs Windows and an installed CLR debugging runtime (ICorDebug stand-in)");

    /// <summary>Throws for a failed HRESULT, the way the wrapper's convenience methods report errors.</summary>
    public static void Check(int hr, string call)
    {
      if (hr < 0)
        throw new System.Runtime.InteropServices.COMException(call + " failed", hr);
    }
  }
}
