// Stand-in for the maker's Win32 interop library (JetBrains.Interop.WinApi.HResults, HResultHelpers): the COM
// result codes the debugger tells apart, and the success/failure checks and messages over raw HRESULTs.
using System;
using System.Runtime.InteropServices;

namespace JetBrains.Interop.WinApi
{
  public enum HResults
  {
    S_OK = 0,
    S_FALSE = 1,
    E_NOTIMPL = unchecked((int) 0x80004001),
    E_NOINTERFACE = unchecked((int) 0x80004002),
    E_FAIL = unchecked((int) 0x80004005),
    E_INVALIDARG = unchecked((int) 0x80070057),
    /// <summary>The application called an interface that was marshalled for a different thread.</summary>
    RpcEApplicationCalled = unchecked((int) 0x8001010E),
    CORDBG_E_PROCESS_TERMINATED = unchecked((int) 0x80131301),
    CORDBG_E_CLASS_NOT_LOADED = unchecked((int) 0x80131303),
    CORDBG_E_IL_VAR_NOT_AVAILABLE = unchecked((int) 0x80131304),
    CORDBG_E_CODE_NOT_AVAILABLE = unchecked((int) 0x80131309),
    CORDBG_E_STATIC_VAR_NOT_AVAILABLE = unchecked((int) 0x8013131A),
    /// <summary>The thread's managed object has not been created yet.</summary>
    CorDbgEObjectNotCollected = unchecked((int) 0x80131C30),
  }

  public static class HResultHelpers
  {
    public static bool SUCCEEDED(int hr) => hr >= 0;

    public static bool FAILED(int hr) => hr < 0;

    public static bool FAILED(HResults hr) => (int) hr < 0;

    /// <summary>The code's name where it is known, then "(Exception from HRESULT: 0x........)".</summary>
    public static string GetFullMessageForHr(HResults hr)
    {
      var name = Enum.IsDefined(typeof(HResults), hr) ? hr.ToString() : "Unknown error";
      return $"{name} (Exception from HRESULT: 0x{(int) hr:X8})";
    }

    /// <summary>Null for a success code; otherwise a COMException that carries the code and its message.</summary>
    public static Exception GetExceptionIfFailed(int hr, string message = null)
    {
      if (SUCCEEDED(hr)) return null;
      var text = GetFullMessageForHr((HResults) hr);
      return new COMException(message == null ? text : message + " " + text, hr);
    }
  }
}
