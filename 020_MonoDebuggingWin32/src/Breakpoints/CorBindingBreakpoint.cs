/*
 * Wraps one function breakpoint that is bound to a module at a method token and offset. Enabled
 * reads and sets its activation through the breakpoint, and a process that has already terminated
 * counts as inactive. Equality compares the binding location: the module, the method token and the
 * offset. The underlying breakpoint object is not compared. The debugger break event wrapper is
 * built on first access and then reused.
 */
using System.Runtime.InteropServices;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Interop.WinApi;
using JetBrains.Util;
using Mono.Debugging.Client.Breakpoints;

namespace Mono.Debugging.Win32.Breakpoints
{
  public class CorBindingBreakpoint :
    IBindingBreakEvent<ICorDebugModule>
  {
    [NotNull]
    protected ILogger Logger { get; }

    public ICorDebugFunctionBreakpoint Breakpoint { get; }

    /// <summary>
    /// Built on first access and cached in myDebuggerBreakEvent, so every later read returns the
    /// same wrapper around Breakpoint.
    /// </summary>
    IDebuggerBreakEvent IBindingBreakEvent<ICorDebugModule>.DebuggerBreakEvent =>
      myDebuggerBreakEvent ?? (myDebuggerBreakEvent =
        new DebuggerBreakEvent<ICorDebugBreakpoint>(Breakpoint));
    private readonly ICorDebugModule myModule;
    private readonly uint myMethodToken;
    private readonly int myOffset;
    private IDebuggerBreakEvent myDebuggerBreakEvent;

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
          // When the debuggee has exited, IsActive fails with CORDBG_E_PROCESS_TERMINATED; that
          // case reads as inactive without logging.
          const HResults processTerminated =
            HResults.CORDBG_E_PROCESS_TERMINATED;

          HResults hResult = (HResults)ex.HResult;
          if (processTerminated == hResult)
          {
            return false;
          }

          // Any other COM failure is logged with module name, token and offset, and the breakpoint
          // still reads as inactive.
          Logger.Error(ex, $"Failed to IsActive breakpoint, {myModule.GetName()}, methodToken {myMethodToken}, offset {myOffset}");
          return false;
        }
      }
      set
      {
        try
        {
          Breakpoint.Activate(value);
        }
        catch (COMException ex)
        {
          // A terminated process is ignored silently, as in the getter; other COM failures are
          // logged and the requested state is not applied.
          const HResults processTerminated =
            HResults.CORDBG_E_PROCESS_TERMINATED;

          HResults hResult = (HResults)ex.HResult;
          if (processTerminated == hResult)
          {
            return;
          }

          Logger.Error(ex, $"Failed to Activate breakpoint, {myModule.GetName()}, methodToken {myMethodToken}, offset {myOffset}");
        }
      }
    }

    public bool IsInternalBreakevent { get; }

    public CorBindingBreakpoint([NotNull] ILogger logger,
      [NotNull] ICorDebugModule module,
      [NotNull] ICorDebugFunctionBreakpoint breakpoint,
      uint methodToken,
      int offset,
      bool isInternalBreakevent)
    {
      myModule = module;
      Logger = logger;
      Breakpoint = breakpoint;
      myMethodToken = methodToken;
      myOffset = offset;
      IsInternalBreakevent = isInternalBreakevent;
    }

    /// <summary>
    /// Equal only to another CorBindingBreakpoint with the same offset, method token and module
    /// (compared with ==). Breakpoint and IsInternalBreakevent are not compared, so two breakpoint
    /// objects at one location are equal.
    /// </summary>
    public bool Equals(IBindingBreakEvent<ICorDebugModule> bindingBreakEvent)
    {
      var otherBVugBreakpoint = bindingBreakEvent as CorBindingBreakpoint;

      return otherBVugBreakpoint != null &&
             otherBVugBreakpoint.myOffset == myOffset &&
             otherBVugBreakpoint.myMethodToken == myMethodToken &&
             otherBVugBreakpoint.myModule == myModule;
    }

    public bool ModuleEquals(ICorDebugModule module)
    {
      return myModule == module;
    }
  }
}
