/*
 * Supplies the base external-code provider with the CorDebug answers it needs for frames and
 * types: whether each counts as user code, and which assembly declares it. Frames rely on the
 * runtime's user-code flag and find their assembly through the function's method info. Types are
 * always treated as user code and find their assembly through session metadata.
 */
#nullable enable
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using JetBrains.UI.Interop;
using JetBrains.Util;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Util.dataStructures;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.ExternalProviders;
using Mono.Debugging.Backend;
using Mono.Debugging.Utils;
using Mono.Debugging.Win32.Utils;

namespace Mono.Debugging.Win32
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorExternalCodeInfoProvider : ExternalCodeInfoProvider<ICorDebugFrame, ICorDebugType>
  {
    private readonly CorDebuggerSession mySession;
    public CorExternalCodeInfoProvider(IOutputAssembliesProvider outputAssembliesProvider, ILogger logger, CorDebuggerSession session) : base(outputAssembliesProvider, logger)
    {
      mySession = session;
    }

    protected override bool IsJustMyCode(ICorDebugFrame frame)
    {
      return frame.IsUserCodeFrame();
    }
    
    protected override AssemblyNameInfo? GetAssemblyInfo(ICorDebugFrame frame)
    {
      var function = frame.GetFunctionSafe();
      // A frame without an obtainable function yields null, as does any missing link from method
      // to declaring type to assembly.
      if (function == null) return null;
      var methodInfo = function.GetMethodInfo(mySession);
      return methodInfo?.Method?.DeclaringType?.DeclaringAssemblyName;
    }

    protected override bool IsJustMyCode(ICorDebugType type)
    {
      return true; // don't know how to identify it
    }

    protected override AssemblyNameInfo? GetAssemblyInfo(ICorDebugType type)
    {
      var metadataType = type.GetMetadataType(mySession);
      return metadataType.GetTypeInfoForMetadataType()?.DeclaringAssemblyName;
    }
  }
}
