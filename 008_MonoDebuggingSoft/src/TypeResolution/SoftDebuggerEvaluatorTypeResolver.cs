/*
 * Decides, for each evaluation, whether type names go to the external resolver instead of the base
 * class's metadata-based resolution.
 */
using Debugger.Common.ManagedSymbols;
using Debugger.Common.MetadataAndPdb;
using Debugger.Common.Utils;
using JetBrains.Annotations;
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.TypeResolution;
using Mono.Debugging.Soft.Tools.JetMetadataImpl;
using Mono.Debugging.Tools;

namespace Mono.Debugging.Soft.TypeResolution;

using JetBrains.Metadata.Reader.API;

[DebuggerSessionComponent(typeof(SoftDebuggerType))]
public class SoftDebuggerEvaluatorTypeResolver : EvaluatorTypeResolver<SoftEvaluationContext, TypeMirror, Value>
{
  private readonly SoftDebuggerSession mySession;

  public SoftDebuggerEvaluatorTypeResolver(
    [NotNull] ILogger logger,
    [NotNull] SoftJetMetadataTools tools,
    [NotNull] IExternalTypeResolver typeResolver,
    [NotNull] SoftJetRuntimeMetadataTools runtimeTools,
    [NotNull] SoftDebuggerSession session)
    : base(
      tools: tools,
      runtimeTools: runtimeTools,
      typeResolver: typeResolver,
      logger: logger)
  {
    mySession = session;
  }

  /// <summary>
  /// Returns false only when every check passes. The symbols must be neither None nor
  /// FullDebugInfo, and the VM must speak protocol 2.16 or later. The declaring module must have a
  /// PDB reader, and that reader must find the current method by its metadata token. The session's
  /// metadata storage must also hold metadata for the module. The first check that fails returns
  /// true.
  /// </summary>
  protected override bool NeedUseExternalResolver(SoftEvaluationContext context)
  {
    var debugSymbols = mySession.SymbolsKind;
    if (debugSymbols is DebugSymbolsKind.None or DebugSymbolsKind.FullDebugInfo
        || !mySession.VirtualMachine.Version.AtLeast(2, 16))
    {
      return true;
    }

    var method = context.Frame.Method;
    var moduleInfo = mySession.AppDomainsManager.GetOrCreateModuleInfo(method.DeclaringType.Module);
    if (moduleInfo.Reader is not { } pdbReader
        || !pdbReader.IsPdb())
    {
      return true;
    }

    if (pdbReader.GetMethod((uint)method.MetadataToken) is not { } symbolMethod)
    {
      return true;
    }

    var modulesMetadataStorage = context.Session.MetadataStorage;
    var debuggerModuleMetadata = modulesMetadataStorage.GetModuleMetadata(context.Frame.Method.DeclaringType.Module);
    return debuggerModuleMetadata == null;
  }
}
