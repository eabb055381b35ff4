/*
 * Wraps a native function breakpoint set at one IL offset of one method in one module, so the
 * shared breakpoint layer can enable, disable, compare and look it up. When the lifetime passed to
 * the constructor ends, the native breakpoint is deactivated and any error from that is swallowed.
 * Once the debuggee process has terminated, reading Enabled returns false and setting it does
 * nothing. Other COM failures are logged with the module name, method token and offset. Two
 * instances are equal when module, method token and offset all match, whichever native breakpoint
 * object each holds.
 */
using System.Runtime.InteropServices;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Interop.WinApi;
using JetBrains.Lifetimes;
using JetBrains.UI.Interop;
using JetBrains.Util;
using Mono.Debugging.Backend;
using Mono.Debugging.Client.Breakpoints;

namespace Mono.Debugging.Win32.Breakpoints
{
  public class CorBindingBreakpoint : IBindingBreakEvent<ICorDebugModule>
  {
    private readonly uint myMethodToken;
    private readonly Lifetime myLifetime;
    private readonly ICorDebugModule myModule;
    private readonly int myOffset;

    public CorBindingBreakpoint(Lifetime lifetime, [NotNull] ILogger logger, [NotNull] ICorDebugModule module,
      [NotNull] ICorDebugFunctionBreakpoint breakpoint, uint methodToken, int offset, bool isInternalBreakevent)
    {
      myLifetime = lifetime;
      myModule = module;
      Logger = logger;
      Breakpoint = breakpoint;
      myMethodToken = methodToken;
      myOffset = offset;
      IsInternalBreakevent = isInternalBreakevent;

      // The callback receives the breakpoint rather than reading the property, so it only captures
      // what it deactivates. In the manager this lifetime is the user breakpoint intersected with
      // the module, so whichever ends first turns the native breakpoint off.
      lifetime.OnTermination(() => DisableBreakpointSafe(breakpoint));
    }

    [NotNull] protected ILogger Logger { get; }
    public ICorDebugFunctionBreakpoint Breakpoint { get; }

    public bool Enabled
    {
      get
      {
        try
        {
          return Breakpoint.IsActive();
        }
        catch (COMException ex)
        {
          // A terminated process is an expected state, so the breakpoint is reported as inactive
          // without logging an error.
          if ((HResults) ex.HResult == HResults.CORDBG_E_PROCESS_TERMINATED)
            return false;

          Logger.Error(ex, $"Failed to IsActive breakpoint, {myModule.GetName()}, methodToken {myMethodToken}, offset {myOffset}");
          return false;
        }
      }
      set
      {
        try
        {
          Breakpoint.Activate(value).AssertSucceeded("breakpoint.Activate(value)");
        }
        catch (COMException ex)
        {
          if ((HResults) ex.HResult == HResults.CORDBG_E_PROCESS_TERMINATED)
            return;

          Logger.Error(ex, $"Failed to Activate breakpoint, {myModule.GetName()}, methodToken {myMethodToken}, offset {myOffset}");
        }
      }
    }

    private IDebuggerBreakEvent myDebuggerBreakEvent;
    /// <summary>
    /// Created on first access and then reused. The manager builds the same kind of wrapper from a
    /// native breakpoint that was hit when it looks up the owning break event.
    /// </summary>
    IDebuggerBreakEvent IBindingBreakEvent<ICorDebugModule>.DebuggerBreakEvent =>
      myDebuggerBreakEvent ?? (myDebuggerBreakEvent = new DebuggerBreakEvent<ICorDebugBreakpoint>(Breakpoint));

    /// <summary>
    /// Swallows every exception so a termination callback never throws.
    /// </summary>
    private static void DisableBreakpointSafe(ICorDebugFunctionBreakpoint breakpoint)
    {
      try
      {
        breakpoint.Activate(false);
      }
      catch
      {
      }
    }

    public bool IsInternalBreakevent { get; }

    public bool Equals(IBindingBreakEvent<ICorDebugModule> bindingBreakEvent)
    {
      return bindingBreakEvent is CorBindingBreakpoint corBindingBreakpoint
        && corBindingBreakpoint.myOffset == myOffset
        && corBindingBreakpoint.myMethodToken == myMethodToken
        && corBindingBreakpoint.myModule == myModule;
    }

    public bool ModuleEquals(ICorDebugModule module) => myModule == module;
  }
}
