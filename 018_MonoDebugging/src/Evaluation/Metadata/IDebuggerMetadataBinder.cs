/*
 * Converts types between debugger and metadata form in both directions; ToMetadataType may return
 * null, while ToDebuggerType is annotated never null.
 */
using JetBrains.Annotations;

namespace Mono.Debugging.Evaluation.Metadata
{
  public interface IDebuggerMetadataBinder<in TContext, TType, TMetaType>
    where TContext : EvaluationContext
    where TMetaType : class
  {
    [CanBeNull]
    TMetaType ToMetadataType(TContext context, TType type);

    [NotNull]
    TType ToDebuggerType(TContext context, TMetaType metadataType);
  }
}
