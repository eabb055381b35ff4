/*
 * Runs an IL method body inside the soft debugger by building a fresh SoftInterpreterContext and
 * ILCodeInterpreter<Value> for each call. Method execution data runs the body in the frame of a
 * context method, whose local variable count is first read from the module's image. Type execution
 * data runs the body against a supplied this object with a locals count of zero. Only the injected
 * user objects and logger are shared between calls.
 */
using Debugger.Common.MetadataAndPdb;
using JetBrains.Annotations;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Evaluation.NewGen.VirtualExecution;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Soft.Evaluation.NewGen.VirtualExecution
{
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftILCodeExecutor : IILCodeExecutor<SoftEvaluationContext, Value>
  {
    private readonly IUserObjects<SoftEvaluationContext, TypeMirror, Value> myUserObjects;
    private readonly ILogger myLogger;

    public SoftILCodeExecutor([NotNull] IUserObjects<SoftEvaluationContext, TypeMirror, Value> userObjects, [NotNull] ILogger logger)
    {
      myUserObjects = userObjects;
      myLogger = logger;
    }
    /// <summary>
    /// Dispatches on the runtime type of executionData, and any ExecutionDataBase that is neither
    /// method nor type execution data is rejected with ArgumentException.
    /// </summary>
    public Value ExecuteMethod(SoftEvaluationContext ctx, ExecutionDataBase executionData)
    {
      switch (executionData)
      {
        case MethodExecutionData methodExecutionData:
          // The context receives the number of locals declared by the context method, so that
          // count must be computed before the interpreter is created.
          var softInterpreterContext =
            new SoftInterpreterContext(ctx, ClrArithmetic.Instance, executionData.MetadataLoader,
              executionData.AdditionalAssemblyToLoad, GetLocalsCount(methodExecutionData), myUserObjects, myLogger);
          var ilCodeInterpreter = new ILCodeInterpreter<Value>(softInterpreterContext, executionData.MetadataLoader);
          return ilCodeInterpreter.ExecuteMethod(
            executionData.Method, executionData.MethodBody, methodExecutionData.ContextMethod);
          
        case TypeExecutionData<Value> typeExecutionData:
          var softTypeInterpreterContext =
            new SoftInterpreterContext(ctx, ClrArithmetic.Instance, executionData.MetadataLoader,
              executionData.AdditionalAssemblyToLoad, 0, myUserObjects, myLogger);
          var softInterpreter = new ILCodeInterpreter<Value>(softTypeInterpreterContext, executionData.MetadataLoader);
          return softInterpreter.ExecuteMethodInTypeContext(
            executionData.Method, executionData.MethodBody, typeExecutionData.ThisObject);
          
        default:
          throw new System.ArgumentException("executionData");
      }
    }

    /// <summary>
    /// Reads the context method's body from the module image and counts its locals, for example 3
    /// for a body declaring three locals. It never falls back to 0: a module without a PE header,
    /// an unresolvable token, a missing reader or an unreadable body all throw an internal
    /// interpreter error.
    /// </summary>
    private static int GetLocalsCount(MethodExecutionData methodExecutionData)
    {
      var contextMethodDebuggerModule = methodExecutionData.ContextMethodDebuggerModule;
      if (!contextMethodDebuggerModule.IsFullAssembly)
      {
        throw InterpreterErrors.InternalError("Module metadata doesn't contain PE header");
      }

      var assembly = contextMethodDebuggerModule.MetadataAssembly;
      // The reader cookie is disposed when the using block ends, so the body lookup and the locals
      // count must both happen inside it.
      using (var debuggerModuleMetadataCookie = contextMethodDebuggerModule.CreateImageBodyReader())
      {
        var contextMethod = assembly.Internals.GetMethodFromToken((MetadataToken) methodExecutionData.ContextMethodToken);
        if (contextMethod == null)
          throw InterpreterErrors.InternalError($"Cannot find context method with token {methodExecutionData.ContextMethodToken}");

        var imageBodyReader = debuggerModuleMetadataCookie.Reader;
        if (imageBodyReader == null)
          throw InterpreterErrors.InternalError($"Cannot get image body reader for {contextMethod}");

        var methodBody = imageBodyReader.GetMethodBody(contextMethod.Method);
        if (methodBody == null)
          throw InterpreterErrors.InternalError($"Cannot read body of context method {contextMethod}");

        return methodBody.LocalVariables.Length;
      }
    }
  }
}
