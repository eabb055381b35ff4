using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;

namespace Mono.Debugging.Win32
{
  /// <summary>
  /// The helper loaded into the debuggee for the ICorDebug session: type objects, reflection infos, delegates and
  /// assembly loading run through it.
  /// </summary>
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorDebuggingHelper : DebuggingHelper<CorEvaluationContext, ICorDebugType, ICorValue>
  {
    public CorDebuggingHelper(ILogger logger) : base(logger)
    {
    }

    /// <summary>Loads the assembly file into the debuggee from its bytes.</summary>
    public ICorValue LoadAssemblyFrom(CorEvaluationContext ctx, string location) =>
      LoadAssembly(ctx, FileSystemPath.Parse(location).ReadAllBytes());
  }
}
