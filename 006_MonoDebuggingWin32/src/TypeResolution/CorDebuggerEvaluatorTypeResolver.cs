/*
 * Binds the shared evaluator type resolver to CorDebug evaluation contexts, types and values,
 * passing the injected metadata tools, runtime tools, external resolver and logger to the base.
 */
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Evaluation.TypeResolution;
using Mono.Debugging.Win32.Metadata;
using Mono.Debugging.Win32.TypeResolution;

namespace Mono.Debugging.Win32.TypeResolution
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorDebuggerEvaluatorTypeResolver :
    EvaluatorTypeResolver<CorEvaluationContext, ICorDebugType, ICorValue>
  {
    public CorDebuggerEvaluatorTypeResolver(
      [NotNull] ILogger logger,
      [NotNull] CorMetadataTools tools,
      [NotNull] IExternalTypeResolver typeResolver,
      [NotNull] CorRuntimeMetadataTools runtimeTools) : base(tools, runtimeTools, typeResolver, logger)
    {
    }

    protected override bool NeedUseExternalResolver(CorEvaluationContext context)
    {
      // Returns false for every context, reporting that the injected external resolver is not
      // needed.
      return false;
    }
  }
}
