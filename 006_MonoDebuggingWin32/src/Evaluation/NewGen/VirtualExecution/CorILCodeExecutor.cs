/*
 * Runs interpreted IL for a debugger evaluation inside the current frame, which must be an IL
 * frame. Each call builds a context from the evaluation, the CLR arithmetic helper, the metadata
 * loader and the user objects, and hands it to a fresh interpreter. A non-null raw result is
 * wrapped back into a value.
 */
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using Mono.Debugging.Autofac;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.NewGen.VirtualExecution;

namespace Mono.Debugging.Win32.Evaluation.NewGen.VirtualExecution;

[DebuggerSessionComponent(typeof(CorDebuggerType))]
public class CorILCodeExecutor : IILCodeExecutor<CorEvaluationContext, ICorValue> {
  private readonly IUserObjects<CorEvaluationContext, ICorDebugType, ICorValue?> myUserObjects;

  public CorILCodeExecutor(IUserObjects<CorEvaluationContext, ICorDebugType, ICorValue?> userObjects) {
    myUserObjects = userObjects;
  }

  public ICorValue? ExecuteMethod(CorEvaluationContext ctx, ExecutionDataBase executionData) {
    // Only an IL frame can host interpretation. A non-IL frame, or execution data that matches
    // neither case below, falls through to the throw at the end.
    if (ctx.Frame.QI<ICorDebugILFrame>() != null) {
      var context = new CorInterpreterContext(ctx, ClrArithmetic.Instance, ctx.Eval, executionData.AdditionalAssemblyToLoad,
        executionData.MetadataLoader, myUserObjects);

      switch (executionData) {
        case MethodExecutionData methodData:
          var methodResult = new ILCodeInterpreter<ICorDebugValue>(context, executionData.MetadataLoader).ExecuteMethod(executionData.Method,
            executionData.MethodBody, methodData.ContextMethod);
          // A null interpreter result stays null rather than being wrapped.
          return methodResult == null ? null : SimpleCorValue.Create(methodResult);
        case TypeExecutionData<ICorValue> typeData:
          var thisValue = typeData.ThisObject.Value;
          var thisType = thisValue.Type();

          // A pointer-like reference is dereferenced so the interpreter receives the object itself
          // as this.
          if (thisValue.QI<ICorDebugReferenceValue>() is {} referenceValue && thisType.IsPointerLike())
            thisValue = referenceValue.Dereference();

          var methodTypeResult = new ILCodeInterpreter<ICorDebugValue>(context, executionData.MetadataLoader).ExecuteMethodInTypeContext(
            executionData.Method, executionData.MethodBody, thisValue);
          return methodTypeResult == null ? null : SimpleCorValue.Create(methodTypeResult);
      }
    }

    throw InterpreterErrors.InvalidStateError("Cannot evaluate inside non-IL frame");
  }
}
