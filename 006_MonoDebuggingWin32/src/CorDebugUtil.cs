/*
 * Static ICorDebug helpers. The MTA check forwards to CorDebuggerSession, and a test tells whether
 * a function is the MoveNext of an async state machine.
 */
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using Mono.Debugging.Win32.Utils;

namespace Mono.Debugging.Win32
{
  public static class CorDebugUtil
  {
    public static void AssertMTA() => CorDebuggerSession.AssertMTA();

    /// <summary>MoveNext of a class that implements IAsyncStateMachine: the body of an async method.</summary>
    public static bool IsStateMachineMoveNextMethod([NotNull] ICorDebugFunction function, [NotNull] CorDebuggerSession session)
    {
      var method = function.GetMethodInfo(session)?.Method;
      if (method == null || method.Name != "MoveNext") return false;
      // Matched by interface full name only, so the MoveNext of an iterator, which does not
      // implement IAsyncStateMachine, gives false.
      return method.DeclaringType.Interfaces.Any(x => x.Type?.FullyQualifiedName == "System.Runtime.CompilerServices.IAsyncStateMachine");
    }
  }
}
