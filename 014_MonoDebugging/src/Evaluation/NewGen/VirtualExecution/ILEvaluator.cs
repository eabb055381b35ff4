/*
 * Evaluates a debugger expression by compiling it into a small assembly and interpreting the IL of
 * a generated method. IsApplicable makes three checks: a metadata loader must be loaded, a frame
 * state must be available, and the compiler must accept the frame. Evaluate gets a compile result
 * from the frame state provider and the compiler. ExecuteMethod then loads the assembly bytes as
 * metadata, finds the named type and method, reads its IL body and passes it to the IL code
 * executor. Interpreter exceptions are turned into evaluator exceptions, and the kind of exception
 * decides how the error is reported.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.IL;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Reader.Impl;
using JetBrains.Metadata.Utils;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.Evaluation.NewGen.Compilation;

namespace Mono.Debugging.Evaluation.NewGen.VirtualExecution
{
  [DebuggerSessionComponent(typeof(DebuggerType))]
  public class ILEvaluator<TContext, TType, TValue> : ExpressionEvaluatorBase<TContext, TType, TValue>
    where TContext : EvaluationContext
    where TType : class
    where TValue : class
  {
    private readonly ILogger myLogger;
    private readonly ICompilationFrameStateProvider<TContext> myFrameStateProvider;
    private readonly IDebuggerExpressionCompiler<TContext> myExpressionCompiler;
    private readonly IMetadataHolder myMetadataHolder;
    private readonly IILCodeExecutor<TContext, TValue> myILCodeExecutor;
    private readonly IUserObjects<TContext, TType, TValue> myUserObjects;

    public ILEvaluator(
      ILogger logger,
      IObjectValueAdaptor<TContext, TType, TValue> adapter,
      ICompilationFrameStateProvider<TContext> frameStateProvider,
      IDebuggerExpressionCompiler<TContext> expressionCompiler,
      IMetadataHolder metadataHolder,
      IILCodeExecutor<TContext, TValue> ilCodeExecutor,
      IUserObjects<TContext, TType, TValue> userObjects) : base(adapter)
    {
      myLogger = logger;
      myFrameStateProvider = frameStateProvider;
      myExpressionCompiler = expressionCompiler;
      myMetadataHolder = metadataHolder;
      myILCodeExecutor = ilCodeExecutor;
      myUserObjects = userObjects;
    }

    public override int Priority => 5;

    /// <summary>
    /// Checks run in order and stop at the first failure, which is logged at trace level and makes
    /// the method return false. The metadata loader is checked first because ExecuteMethod loads
    /// the generated assembly through it.
    /// </summary>
    public override bool IsApplicable(TContext context)
    {
      if (myMetadataHolder.MetadataLoader == null)
      {
        myLogger.Trace("MetadataLoader is null");
        return false;
      }
     
      var frameState = myFrameStateProvider.GetFrameState(context);
      if (frameState == null)
      {
        myLogger.Trace("FrameState is null");
        return false;
      }
      
      if (!myExpressionCompiler.CanCompile(context, frameState))
      {
        myLogger.Trace("Compiler cannot compile at this context");
        return false;
      }

      return true;
    }

    public override ValueReference<TContext, TType, TValue> Evaluate(TContext ctx, string exp, TType expectedType)
    {
      // The frame state is fetched again here, not carried over from IsApplicable, and it supplies
      // the module and method token of the paused method used during execution.
      var frameState = myFrameStateProvider.GetFrameState(ctx);
      var compiledResult = myExpressionCompiler.CompileExpression(ctx, frameState, exp);

      switch (compiledResult)
      {
        case FailedResult f:
          // The compiler's message becomes the evaluator error text unchanged.
          throw new EvaluatorException(f.ErrorMessage);
        case SuccessResult s:
        {
          // Replaces ctx, so the rest of this evaluation, including the returned literal, uses the
          // context with the specifiers applied.
          if (s.FormatSpecifiers != null)
            ctx = ctx.WithFormatSpecifiers(s.FormatSpecifiers);

          var value = ExecuteMethod(ctx, exp, frameState.ContextMethodModule, frameState.MethodToken, s.Assembly, s.TypeName, s.MethodName);
          // A null result from the executor is treated as a method with no return value and shown
          // as a void literal. A non-null value is wrapped with default(TType) passed as its type.
          return value != null
            ? LiteralValueReference.CreateTargetObjectLiteral(Adapter, ctx, exp, value, default(TType))
            : LiteralValueReference.CreateVoidReturnLiteral(Adapter, ctx, exp);
        }
        // Any other ICompilationResult type, or a null result, yields a null reference instead of
        // an exception.
        default:
          return null;
      }
    }

    private TValue ExecuteMethod(TContext context, string exp,
      AppDomainsInfo.ModuleMetadata contextMethodModule,
      int contextMethodToken,
      byte[] assembly, string typeName, string methodName)
    {
      JetBrains.Metadata.Access.ILReader.ILReaderMetadataAccess metadataAccess;
      // The stream only needs to live while the metadata reader is constructed.
      using (var stream = new MemoryStream(assembly))
      {
        metadataAccess = new JetBrains.Metadata.Access.ILReader.ILReaderMetadataAccess(stream, null, DateTime.Now, null);
      }

      // The filter lambda accepts every entry, so nothing in the generated module is filtered out.
      var module = myMetadataHolder.MetadataLoader.LoadAssemblyModule(null, metadataAccess, MetadataToken.Nil, info => true, true, null);

      // The body reader reads the same bytes through an unmanaged blob. It is disposed only after
      // execution, so the method body is used inside this block.
      using (var reader = new ImageBodyReader(module, new UnmanagedBlob(UnmanagedBlock.FromArray(assembly))))
      {
        var generatedType = module.GetTypeFromQualifiedName(typeName, false) as IMetadataClassType;
        if (generatedType == null || !generatedType.IsResolved)
        {
          // Reports failure through Assertion.Fail when the type is missing or unresolved.
          Assertion.Fail($"Type {typeName} is not found in generated assembly");
        }

        var generatedTypeInfo = generatedType.Type;
        // Matches by name only, so if the generated type has overloads, the first one listed is
        // the one used.
        var generatedMethod = generatedTypeInfo.GetMethods().FirstOrDefault(method => method.Name == methodName);
        if (generatedMethod == null)
        {
          Assertion.Fail($"Method {methodName} is not found in generated type {typeName}");
        }

        var body = reader.GetMethodBody(generatedMethod);
        if (body == null)
        {
          Assertion.Fail("There is no IL method body inside generated assembly");
        }

        // The IL listing is built only when trace logging is on, which avoids rendering every
        // instruction on each evaluation.
        if (myLogger.IsTraceEnabled())
        {
          var stringBuilder = new StringBuilder();
          stringBuilder.AppendLine("Evaluating expression: " + exp);
          stringBuilder.AppendLine($"Generated method: {generatedMethod}");
          stringBuilder.AppendLine($"IL code:");
          foreach (var instruction in body.Instructions)
          {
            stringBuilder.AppendLine($"\t{IlRenderer.GetInstructionString(instruction)}");
          }
          myLogger.Trace(stringBuilder.ToString());
        }

        try
        {
          // The paused frame's module and method token are passed along with the generated method
          // and its raw bytes.
          var data = new MethodExecutionData(myMetadataHolder.MetadataLoader, generatedMethod, body, assembly, contextMethodModule, contextMethodToken);
          var result = myILCodeExecutor.ExecuteMethod(context, data);

          return result;
        }
        catch (ExpectedInterpreterException e)
        {
          if (myLogger.IsTraceEnabled())
          {
            myLogger.Trace(e);
          }
          // Reports the wrapped exception's full type name and message, so the user sees it as if
          // the expression had thrown it.
          throw new SyntheticEvaluatorExceptionThrownException(e.RealException.GetType().FullName, e.RealException.Message);
        }
        catch (InternalInterpreterException e)
        {
          // An internal error is always logged as a warning, whatever the trace setting, and the
          // message gets a prefix.
          myLogger.Warn(e);
          throw new EvaluatorException($"Debugger internal error: {e.Message}");
        }
        catch (InterpreterException e)
        {
          if (myLogger.IsTraceEnabled())
          {
            myLogger.Trace(e);
          }
          throw new EvaluatorException(e.Message);
        }
      }
    }

    /// <summary>
    /// User variables are not supported by this evaluator, so both methods throw.
    /// </summary>
    public override void AddUserVariable(string variable, ValueReference<TContext, TType, TValue> valueReference)
    {
      throw new NotSupportedException();
    }

    public override void RemoveUserVariable(string variable)
    {
      throw new NotSupportedException();
    }
  }
}
