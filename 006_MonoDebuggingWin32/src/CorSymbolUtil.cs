/*
 * Extension that resolves a debugger function to its symbol method by finding the module's symbol
 * reader and querying it with the function's metadata token.
 */
using Debugger.Common.ManagedSymbols;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.UI.Interop;

namespace Mono.Debugging.Win32
{
  public static class CorSymbolUtil
  {
    [CanBeNull]
    public static IManagedSymbolMethod GetSymbolMethod(this ICorDebugFunction func, CorDebuggerSession session, bool canGetDebugInfoFromHost = false)
    {
      var module = func.GetModule();
      var symbolReader = session.GetReaderForModule(module, canGetDebugInfoFromHost, false);
      // A module without a symbol reader has no symbols, so null is returned.
      if (symbolReader == null)
        return null;

      func.GetToken(out uint mdMethodDef).AssertSucceeded("func.GetToken(&mdMethodDef)");
      return symbolReader.GetMethod(mdMethodDef);
    }
  }
}
