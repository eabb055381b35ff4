// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.SharpGenUtil): value and BOOL helpers
// shared by the SharpGen-style interfaces.
using JetBrains.Debugger.CorApi.ComInterop;

namespace JetBrains.Debugger.CorApi.SharpGenUtil
{
  public static class CorValueExtensionsShared
  {
    public static ICorDebugType GetExactType(ICorDebugValue value) => ICorDebugValueEx.GetExactType(value);

    /// <summary>A bool as the 0/1 of a COM BOOL argument.</summary>
    public static int ToInt(this bool value) => value ? 1 : 0;
  }
}
