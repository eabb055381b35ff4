/*
 * Declares two ways to run IL. An executor runs a method described by execution data in a context.
 * An interpreter runs a metadata method body either in a calling method's context or with an
 * explicit this value. Both ExecuteMethod results may be null.
 */
using JetBrains.Annotations;
using JetBrains.Metadata.Reader.API;

namespace Mono.Debugging.Evaluation.NewGen.VirtualExecution
{
  public interface IILCodeExecutor<in TContext, out TValue> where TContext : EvaluationContext where TValue : class
  {
    [CanBeNull]
    TValue ExecuteMethod(TContext ctx, ExecutionDataBase executionData);
  }
  public interface IILCodeInterpreter<TValue>
  {
    [CanBeNull]
    TValue ExecuteMethod(
      IMetadataMethod metadataMethod,
      IMethodBody methodBody,
      IMetadataMethod contextMethod
    );

    TValue ExecuteMethodInTypeContext(IMetadataMethod metadataMethod, IMethodBody methodBody, TValue thisValue);
  }
}
