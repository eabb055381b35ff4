/*
 * Adds the method-aware runtime interface on top of the shared soft runtime metadata tools, which
 * supply locals, parameters and imports.
 */
using Debugger.Common.ManagedSymbols;
using Debugger.Common.Utils;
using JetBrains.Annotations;
using JetBrains.Metadata.Access;
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Soft.Metadata;
using Mono.Debugging.Soft.Tools;
using Mono.Debugging.Soft.Utils;
using Mono.Debugging.Tools;

namespace Mono.Debugging.Soft.MirrorImpl.Tools;

[DebuggerSessionComponent(typeof(SoftDebuggerType))]
public class SoftMirrorRuntimeMetadataTools : SoftRuntimeMetadataTools,
  IRuntimeMetadataTools<SoftEvaluationContext, TypeMirror, Value, MethodMirror>
{
  public SoftMirrorRuntimeMetadataTools(
    [NotNull] SoftDebuggerAppDomainsInfo.SoftDebuggerAppDomainsManager appDomainsManager,
    SoftMetadataStorage metadataStorage)
    : base(appDomainsManager)
  {
  }

  /// <summary>
  /// The current method is the method that the evaluation context's frame is executing.
  /// </summary>
  public MethodMirror GetCurrentMetadataMethod(SoftEvaluationContext context)
    => context.Frame.Method;
}
