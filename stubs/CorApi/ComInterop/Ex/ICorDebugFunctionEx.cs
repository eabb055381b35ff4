// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop): convenience members over
// the raw ICorDebugFunction and ICorDebugCode calls; each asserts the HRESULT.
using System;
using JetBrains.Debugger.CorApi.SharpGenUtil;

namespace JetBrains.Debugger.CorApi.ComInterop
{
  public static class ICorDebugFunctionEx
  {
    public static ICorDebugModule GetModule(this ICorDebugFunction function)
    {
      Native.Check(function.GetModule(out var module), "ICorDebugFunction.GetModule");
      return module;
    }

    public static ICorDebugClass GetClass(this ICorDebugFunction function)
    {
      Native.Check(function.GetClass(out var @class), "ICorDebugFunction.GetClass");
      return @class;
    }

    public static uint GetToken(this ICorDebugFunction function)
    {
      Native.Check(function.GetToken(out var token), "ICorDebugFunction.GetToken");
      return token;
    }

    public static ICorDebugCode GetILCode(this ICorDebugFunction function)
    {
      Native.Check(function.GetILCode(out var code), "ICorDebugFunction.GetILCode");
      return code;
    }

    public static ICorDebugCode GetNativeCode(this ICorDebugFunction function)
    {
      Native.Check(function.GetNativeCode(out var code), "ICorDebugFunction.GetNativeCode");
      return code;
    }

    public static uint GetCurrentVersionNumber(this ICorDebugFunction function)
    {
      Native.Check(function.GetCurrentVersionNumber(out var version), "ICorDebugFunction.GetCurrentVersionNumber");
      return version;
    }

    /// <summary>The edit-and-continue version of the function's code, from ICorDebugFunction2.</summary>
    public static uint GetVersionNumber(this ICorDebugFunction function)
    {
      Native.Check(function.QIStrong<ICorDebugFunction2>().GetVersionNumber(out var version), "ICorDebugFunction2.GetVersionNumber");
      return version;
    }

    /// <summary>The code bytes from the offset to the end of the method.</summary>
    public static byte[] GetEntireCode(this ICorDebugCode code, uint startOffset)
    {
      Native.Check(code.GetSize(out var size), "ICorDebugCode.GetSize");
      if (startOffset >= size) return Array.Empty<byte>();
      var buffer = new byte[size - startOffset];
      Native.Check(code.GetCode(startOffset, size, (uint) buffer.Length, buffer, out var read), "ICorDebugCode.GetCode");
      if (read < buffer.Length) Array.Resize(ref buffer, (int) read);
      return buffer;
    }
  }
}

namespace JetBrains.Debugger.CorApi.ComInterop
{
  public static class ICorDebugClassEx
  {
    public static ICorDebugModule GetModule(this ICorDebugClass @class)
    {
      Native.Check(@class.GetModule(out var module), "ICorDebugClass.GetModule");
      return module;
    }

    public static uint GetToken(this ICorDebugClass @class)
    {
      Native.Check(@class.GetToken(out var token), "ICorDebugClass.GetToken");
      return token;
    }
  }
}

namespace JetBrains.Debugger.CorApi.ComInterop
{
  public static class ICorDebugBreakpointEx
  {
    public static bool IsActive(this ICorDebugBreakpoint breakpoint)
    {
      Native.Check(breakpoint.IsActive(out var active), "ICorDebugBreakpoint.IsActive");
      return active;
    }

    public static ICorDebugFunction GetFunction(this ICorDebugFunctionBreakpoint breakpoint)
    {
      Native.Check(breakpoint.GetFunction(out var function), "ICorDebugFunctionBreakpoint.GetFunction");
      return function;
    }
  }
}
