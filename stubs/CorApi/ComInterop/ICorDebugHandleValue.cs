// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop): ICorDebugHandleValue's
// Dispose, which frees the GC handle in the debuggee and answers an HRESULT (it hides ComObject.Dispose).
namespace JetBrains.Debugger.CorApi.ComInterop
{
  public partial class ICorDebugHandleValue
  {
    public new int Dispose() { return Native.NotImplemented; }
  }
}
