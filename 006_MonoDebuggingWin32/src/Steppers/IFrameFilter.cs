/*
 * Decides for each stack frame whether it should be skipped.
 */
using JetBrains.Debugger.CorApi.ComInterop;

namespace Mono.Debugging.Win32.Steppers
{
  public interface IFrameFilter
  {
    bool SkipFrame(ICorDebugFrame frame);
  }
}
