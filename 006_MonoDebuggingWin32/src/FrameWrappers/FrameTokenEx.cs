using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;

namespace Mono.Debugging.Win32.FrameWrappers
{
  public static class FrameTokenEx
  {
    /// <summary>The method token of the frame's function.</summary>
    public static uint GetToken([NotNull] this ICorDebugFrame frame) => frame.GetFunctionToken();
  }
}
