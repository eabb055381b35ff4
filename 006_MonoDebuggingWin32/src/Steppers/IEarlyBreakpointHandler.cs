/*
 * Same signature as IBreakpointHandler, but a distinct interface type.
 */
using JetBrains.Debugger.CorApi.ComInterop;

namespace Mono.Debugging.Win32.Steppers
{
  public interface IEarlyBreakpointHandler
  {
    bool TryHandleBreakpoint(ICorDebugThread thread, ICorDebugBreakpoint breakpoint);
  }
}
