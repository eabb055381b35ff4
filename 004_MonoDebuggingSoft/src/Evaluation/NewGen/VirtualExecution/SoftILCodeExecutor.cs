/*
 * Interprets a method's IL for the soft debugger. ExecuteMethod reads the context method's body
 * from its module's metadata bytes and packs it with the evaluation context, arithmetic, metadata
 * loader and user objects into a SoftInterpreterContext. An ILCodeInterpreter then runs the
 * requested method and returns its Value.
 */
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Reader.Impl;
using JetBrains.Metadata.Utils;
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.NewGen.VirtualExecution;

namespace Mono.Debugging.Soft.Evaluation.NewGen.VirtualExecution;

[DebuggerSessionComponent(typeof(SoftDebuggerType))]
public class SoftILCodeExecutor(IUserObjects<SoftEvaluationContext, TypeMirror, Value> userObjects, ILogger logger)
    : IILCodeExecutor<SoftEvaluationContext, Value>
{
    public Value ExecuteMethod(SoftEvaluationContext ctx, MethodExecutionData methodExecutionData)
    {
        var methodModule = methodExecutionData.ContextMethodModule;

        // Reading the body needs a PE header; without one, evaluation stops with an internal
        // error.
        if (!methodModule.HasPeHeader)
          throw InterpreterErrors.InternalError("Module metadata doesn't contain PE header");
        var metadataModule = methodModule.MetadataAssembly;

        // Declared with using, so the reader is disposed only when ExecuteMethod returns, after
        // interpretation finishes.
        using var metadataReader = new ImageBodyReader(metadataModule, new UnmanagedBlob(UnmanagedBlock.FromArray(methodModule.Metadata)));
        var methodInfo = metadataModule.Internals.GetMethodFromToken((MetadataToken)methodExecutionData.ContextMethodToken);
        if (methodInfo == null)
            throw InterpreterErrors.InternalError($"Cannot find context method with token {methodExecutionData.ContextMethodToken}");
        var methodBody = metadataReader.GetMethodBody(methodInfo.Method);
        if (methodBody == null)
            throw InterpreterErrors.InternalError($"Cannot read body of context method {methodInfo}");

        // The context method's body goes into the context, while the method being run supplies its
        // own body separately.
        var context = new SoftInterpreterContext(ctx, ClrArithmetic.Instance, methodExecutionData.MetadataLoader,
            methodExecutionData.AdditionalAssemblyToLoad, methodBody, userObjects, logger);
        var interpreter =
            new ILCodeInterpreter<Value>(context, methodExecutionData.MetadataLoader);
        return interpreter.ExecuteMethod(methodExecutionData.Method, methodExecutionData.MethodBody);
    }
}
