/*
 * Represents an exception catchpoint as a binding that has no native breakpoint behind it and is
 * tied to no module. The enabled flag lives only in this object and is guarded by a lock. It reads
 * true only while the catchpoint's lifetime is alive. Setting it after termination is ignored, and
 * termination itself clears it. Equality compares exception name, subclass inclusion and
 * just-my-code, so catchpoints with the same settings count as one binding.
 */
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Lifetimes;
using Mono.Debugging.Backend;
using Mono.Debugging.Client;
using Mono.Debugging.Client.Breakpoints;

namespace Mono.Debugging.Win32.Breakpoints
{
  public class CorBindingCatchpoint : IBindingBreakEvent<ICorDebugModule>
  {
    public IDebuggerBreakEvent DebuggerBreakEvent => null;

    private readonly object myLock = new object();
    private bool myIsEnabled;
    private readonly Catchpoint myCatchpoint;

    public bool Enabled
    {
      get
      {
        using (var cookie = myCatchpoint.Lifetime.UsingExecuteIfAlive())
        {
          lock (myLock)
          {
            return cookie.Succeed && myIsEnabled;
          }
        }
      }
      set
      {
        using (var cookie = myCatchpoint.Lifetime.UsingExecuteIfAlive())
        {
          if (!cookie.Succeed) return;
          lock (myLock)
          {
            myIsEnabled = value;
          }
        }
      }
    }

    public CorBindingCatchpoint([NotNull] Catchpoint catchpoint)
    {
      myCatchpoint = catchpoint;

      myCatchpoint.Lifetime.OnTermination(() =>
      {
        lock (myLock)
        {
          myIsEnabled = false;
        }
      });
    }

    public bool IsInternalBreakevent => true;

    public bool Equals(IBindingBreakEvent<ICorDebugModule> bindingBreakEvent)
    {
      return bindingBreakEvent is CorBindingCatchpoint corBindingCatchpoint
        && myCatchpoint.IncludeSubclasses == corBindingCatchpoint.myCatchpoint.IncludeSubclasses
        && myCatchpoint.JustMyCode == corBindingCatchpoint.myCatchpoint.JustMyCode
        && myCatchpoint.ExceptionName == corBindingCatchpoint.myCatchpoint.ExceptionName;
    }

    /// <summary>
    /// Always false, because this binding belongs to no particular module.
    /// </summary>
    public bool ModuleEquals(ICorDebugModule module) => false;
  }
}
