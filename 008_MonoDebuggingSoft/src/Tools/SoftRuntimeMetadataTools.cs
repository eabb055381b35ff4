/*
 * Supplies runtime metadata for expression evaluation in the soft debugger. Locals and parameters
 * come from the session adapter, imports come from the methods known for the source file and from
 * symbol data, and core-library namespaces come from the session's debugging helper.
 */
using System.Collections.Generic;
using System.Linq;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.Utils;
using JetBrains.Annotations;
using JetBrains.Metadata.Access;
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Client;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Soft.Metadata;
using Mono.Debugging.Soft.Utils;
using Mono.Debugging.Tools;

namespace Mono.Debugging.Soft.Tools;

public class SoftRuntimeMetadataTools :
  IRuntimeMetadataTools<SoftEvaluationContext, TypeMirror, Value>
{
  protected SoftDebuggerAppDomainsInfo.SoftDebuggerAppDomainsManager AppDomainsManager { get; }

  public SoftRuntimeMetadataTools(
    [NotNull] SoftDebuggerAppDomainsInfo.SoftDebuggerAppDomainsManager appDomainsManager)
  {
    AppDomainsManager = appDomainsManager;
  }

  public IEnumerable<ValueReference<SoftEvaluationContext, TypeMirror, Value>> GetLocals(SoftEvaluationContext context)
    => context.Session.Adapter.GetLocalVariables(context);

  public IEnumerable<ValueReference<SoftEvaluationContext, TypeMirror, Value>> GetParameters(SoftEvaluationContext context)
    => context.Session.Adapter.GetParameters(context);

  public virtual ISet<IManagedImport> GetAvailableImports(SoftEvaluationContext context)
  {
    // When the frame's location has no source file, there is nothing to match methods against, so
    // no imports are offered.
    var sourceFile = context.Frame.Location.SourceFile;
    if (sourceFile.IsNullOrEmpty())
      return EmptySet<IManagedImport>.Instance;
    var metadataDebuggerAppDomains = AppDomainsManager;
    var loadedModuleInfo = metadataDebuggerAppDomains.GetOrCreateModuleInfo(context.Frame.Method.DeclaringType.Module);
    // Each method the manager maps to this source file contributes its declaring type's namespace
    // as an import; types without a namespace contribute nothing.
    var metadataMethodInfos = metadataDebuggerAppDomains
      .GetMethods(sourceFile)
      .SelectNotNull(x =>
      {
        var ns = x.DeclaringType.Namespace;
        if (!StringUtil.IsNotEmpty(ns))
          return null;
        return new ManagedImport(null, ns, null, MetadataToken.Nil);
      })
      .ToArray();
    var set = new HashSet<IManagedImport>(metadataMethodInfos);
    // Imports that the symbol reader records for the current method are added too, looked up by
    // its metadata token. A module without a reader, or a method the reader does not know, adds
    // none.
    var symbolMethod = loadedModuleInfo.Reader?.GetMethod((uint)context.Frame.Method.MetadataToken);
    if (symbolMethod != null)
      set.AddItems(symbolMethod.GetImports().ToArray());
    return set;
  }

  [NotNull]
  public virtual ISet<string> GetNamespacesFromCorLib(SoftEvaluationContext context)
  {
    IDebuggingHelper<SoftEvaluationContext, TypeMirror, Value> debuggingHelper = context.Session.DebuggingHelper;

    return debuggingHelper.GetNamespacesFromMsCorLib(context);
  }
}
