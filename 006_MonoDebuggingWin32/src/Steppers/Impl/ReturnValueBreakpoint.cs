using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;

namespace Mono.Debugging.Win32.Steppers.Impl
{
  /// <summary>
  /// A breakpoint where the value returned by a call is live: the call's IL offset, its callee token (0 when
  /// not known statically) and the index of the call on its line.
  /// </summary>
  public class ReturnValueBreakpoint
  {
    public ReturnValueBreakpoint([NotNull] ICorDebugFunctionBreakpoint breakpoint, uint ilOffset, uint functionToken, int callIndex)
    {
      Breakpoint = breakpoint;
      IlOffset = ilOffset;
      FunctionToken = functionToken;
      CallIndex = callIndex;
    }

    [NotNull] public ICorDebugFunctionBreakpoint Breakpoint { get; }
    public uint IlOffset { get; }
    public uint FunctionToken { get; }
    public int CallIndex { get; }
  }
}
