/*
 * Reads what is in scope for an evaluation context: locals, parameters, available imports and the
 * namespaces found in the core library. The derived interface adds the current context's metadata
 * method, which may be null. Both interfaces limit the context to EvaluationContext and require
 * type and value to be reference types.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using JetBrains.Metadata.Reader.API;
using Debugger.Common.ManagedSymbols;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Tools
{
  public interface IRuntimeMetadataTools<TContext, TType, TValue>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    [NotNull]
    IEnumerable<ValueReference<TContext, TType, TValue>> GetLocals([NotNull] TContext context);

    [NotNull]
    IEnumerable<ValueReference<TContext, TType, TValue>> GetParameters([NotNull] TContext context);

    [NotNull]
    ISet<IManagedImport> GetAvailableImports([NotNull] TContext context);

    [NotNull]
    ISet<string> GetNamespacesFromCorLib([NotNull] TContext context);
  }
  

  public interface
    IRuntimeMetadataTools<TContext, TType, TValue, TMetaMethod> : IRuntimeMetadataTools<TContext, TType, TValue>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    [CanBeNull]
    TMetaMethod GetCurrentMetadataMethod([NotNull] TContext context);
  }
}
