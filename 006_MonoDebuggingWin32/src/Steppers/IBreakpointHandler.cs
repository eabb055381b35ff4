/*
 * Lets a handler take up a breakpoint hit on a thread, returning whether it did.
 */
using JetBrains.Debugger.CorApi.ComInterop;

namespace Mono.Debugging.Win32.Steppers
{
  public interface IBreakpointHandler
  {
    bool TryHandleBreakpoint(ICorDebugThread thread, ICorDebugBreakpoint breakpoint);
  }
}
