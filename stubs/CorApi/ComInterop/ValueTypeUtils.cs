// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop): reads a primitive value of the given element
// type straight from the debuggee's memory.
using System;
using JetBrains.Debugger.CorApi.ValueTypes;

namespace JetBrains.Debugger.CorApi.ComInterop
{
  public static class ValueTypeUtils
  {
    public static unsafe object GetValueByAddress(ICorDebugProcess process, CorElementType type, ulong address)
    {
      var bytes = new byte[Math.Max(CorValueTypes.SizeOf(type), 1)];
      fixed (byte* pointer = bytes)
        Native.Check(process.ReadMemory(address, bytes.Length, (IntPtr) pointer, out _), "ICorDebugProcess.ReadMemory");
      return CorValueTypes.ToObject(type, bytes);
    }
  }
}
