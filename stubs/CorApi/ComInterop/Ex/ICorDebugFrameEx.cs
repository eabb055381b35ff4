// Stand-in for the maker's ICorDebug wrapper (JetBrains.Debugger.CorApi.ComInterop): convenience members over
// the raw ICorDebugFrame calls; each asserts the HRESULT, the *Safe forms answer null instead.
using JetBrains.Debugger.CorApi.Utils;
using JetBrains.Debugger.CorApi.SharpGenUtil;

namespace JetBrains.Debugger.CorApi.ComInterop
{
  public static class ICorDebugFrameEx
  {
    public enum CorFrameType
    {
      Unknown,
      ILFrame,
      NativeFrame,
      InternalFrame
    }

    public static CorFrameType GetFrameType(this ICorDebugFrame frame)
    {
      if (frame.Is<ICorDebugILFrame>()) return CorFrameType.ILFrame;
      if (frame.Is<ICorDebugNativeFrame>()) return CorFrameType.NativeFrame;
      if (frame.Is<ICorDebugInternalFrame>()) return CorFrameType.InternalFrame;
      return CorFrameType.Unknown;
    }

    public static ICorDebugFunction GetFunction(this ICorDebugFrame frame)
    {
      Native.Check(frame.GetFunction(out var function), "ICorDebugFrame.GetFunction");
      return function;
    }

    public static ICorDebugFunction GetFunctionSafe(this ICorDebugFrame frame)
    {
      return frame.GetFunction(out var function) < 0 ? null : function;
    }

    public static uint GetFunctionToken(this ICorDebugFrame frame)
    {
      Native.Check(frame.GetFunctionToken(out var token), "ICorDebugFrame.GetFunctionToken");
      return token;
    }

    public static bool TryGetFunctionToken(this ICorDebugFrame frame, out uint token)
    {
      return frame.GetFunctionToken(out token) >= 0;
    }

    /// <summary>The thread the frame belongs to, through its chain.</summary>
    public static ICorDebugThread GetThread(this ICorDebugFrame frame)
    {
      Native.Check(frame.GetChain(out var chain), "ICorDebugFrame.GetChain");
      Native.Check(chain.GetThread(out var thread), "ICorDebugChain.GetThread");
      return thread;
    }

    public static ICorDebugFrame GetCaller(this ICorDebugFrame frame)
    {
      Native.Check(frame.GetCaller(out var caller), "ICorDebugFrame.GetCaller");
      return caller;
    }

    public static ICorDebugFrame GetCalleeSafe(this ICorDebugFrame frame)
    {
      return frame.GetCallee(out var callee) < 0 ? null : callee;
    }

    /// <summary>Whether the frame's function is user code for Just My Code.</summary>
    public static bool IsJustMyCodeFrame(this ICorDebugFrame frame)
    {
      var function2 = frame.GetFunction().QIStrong<ICorDebugFunction2>();
      Native.Check(function2.GetJMCStatus(out var isJustMyCode), "ICorDebugFunction2.GetJMCStatus");
      return isJustMyCode;
    }

    public static (uint offset, CorDebugMappingResult mappingResult) GetIPAndMappingResult(this ICorDebugILFrame frame)
    {
      Native.Check(frame.GetIP(out var offset, out var mappingResult), "ICorDebugILFrame.GetIP");
      return (offset, mappingResult);
    }

    /// <summary>The frame's generic arguments, the owner type's first and then the method's.</summary>
    public static ICorDebugType[] GetTypeParamEnumWithSkip(this ICorDebugILFrame frame, int skip)
    {
      Native.Check(frame.QIStrong<ICorDebugILFrame2>().EnumerateTypeParameters(out var types), "ICorDebugILFrame2.EnumerateTypeParameters");
      var all = CorEnumUtil.ReadAll<ICorDebugType>(types.GetCount, types.Next);
      return skip <= 0 ? all : System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Skip(all, skip));
    }

    public static uint GetLocalsCount(this ICorDebugILFrame frame)
    {
      Native.Check(frame.EnumerateLocalVariables(out var locals), "ICorDebugILFrame.EnumerateLocalVariables");
      Native.Check(locals.GetCount(out var count), "ICorDebugValueEnum.GetCount");
      return count;
    }
  }
}
