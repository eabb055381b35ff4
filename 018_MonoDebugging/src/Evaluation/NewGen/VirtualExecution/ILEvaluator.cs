/*
 * Evaluates debugger expressions by having an expression compiler emit a small in-memory assembly
 * and running the emitted method's IL through an interpreter. Evaluate gets frame info, compiles
 * the expression, and on success loads the assembly, finds the named type, method and IL body, and
 * hands them to the IL executor with frame-bound execution data. Display strings take the same
 * route through EvaluateInTypeContext, but the execution data is bound to a 'this' object and the
 * compiler gets that object's type info. ExecuteMethod translates interpreter exceptions into
 * evaluator exceptions. IsApplicable gates this on a metadata loader, frame info, and a compiler
 * able to compile in the context.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using JetBrains.Diagnostics;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Access.ILReader;
using JetBrains.Metadata.IL;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Reader.Impl;
using JetBrains.Metadata.Utils;
using JetBrains.Util;
using Mono.Debugging.Autofac;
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
		private readonly ICompilationInfoProvider<TContext, TType> myInfoProvider;
		private readonly IDebuggerExpressionCompiler<TContext> myExpressionCompiler;
		private readonly IMetadataHolder myMetadataHolder;
		private readonly IILCodeExecutor<TContext, TValue> myILCodeExecutor;

		public ILEvaluator(
			ILogger logger, IObjectValueAdaptor<TContext, TType, TValue> adapter,
			ICompilationInfoProvider<TContext, TType> infoProvider,
			IDebuggerExpressionCompiler<TContext> expressionCompiler,
			IMetadataHolder metadataHolder,
			IILCodeExecutor<TContext, TValue> ilCodeExecutor)
			: base(adapter)
		{
			myLogger = logger;
			myInfoProvider = infoProvider;
			myExpressionCompiler = expressionCompiler;
			myMetadataHolder = metadataHolder;
			myILCodeExecutor = ilCodeExecutor;
		}

		public override int Priority => 5;

		/// <summary>
		/// The checks run in order and stop at the first failure, each logged at trace level; all
		/// three must pass for this evaluator to be chosen.
		/// </summary>
		public override bool IsApplicable(TContext context)
		{
			if (myMetadataHolder.MetadataLoader == null)
			{
				myLogger.Trace("MetadataLoader is null");
				return false;
			}

			var frameState = myInfoProvider.GetFrameInfo(context);
			if (frameState == null)
			{
				myLogger.Trace("FrameState is null");
				return false;
			}

			if (!myExpressionCompiler.CanCompile(context))
			{
				myLogger.Trace("Compiler cannot compile at this context");
				return false;
			}

			return true;
		}

		/// <summary>
		/// DebuggerDisplayUtil splits the display string and calls back for each sub-expression,
		/// which is evaluated against thisObj and turned into text with CallToString. Only a
		/// FormatException from a malformed string is caught, returning the raw text unchanged;
		/// evaluation errors from a sub-expression propagate.
		/// </summary>
		public override string EvaluateDisplayString(TContext ctx, TValue thisObj, string exp)
		{
			try
			{
				return DebuggerDisplayUtil.EvaluateDisplayString(exp, subExpression =>
				{
					var result = EvaluateInTypeContext(ctx, thisObj, subExpression);

					var resultAsString = Adapter.CallToString(ctx, result);

					return resultAsString;
				});
			}
			catch (FormatException ex)
			{
				myLogger.Trace("Malformed display string '" + exp + "': " + ex.Message);
				return exp;
			}
		}

		private TValue EvaluateInTypeContext(TContext ctx, TValue thisObj, string exp)
		{
			var type = Adapter.GetValueType(ctx, thisObj);
			var info = myInfoProvider.GetTypeInfo(ctx, type);

			// No type info means the compiler has nothing to bind the expression to, so evaluation
			// stops before compiling.
			if (info == null)
			{
				throw new EvaluatorException("Cannot evaluate inside this context");
			}

			var invocationResult = myExpressionCompiler.CompileDisplayString(ctx, info, exp);
			switch (invocationResult)
			{
				case FailedResult failedResult:
					throw new EvaluatorException(failedResult.ErrorMessage);

				case SuccessResult successResult:
					if (successResult.FormatSpecifiers != null)
					{
						// The context is replaced only for this evaluation, so the specifiers
						// affect how this result is formatted and nothing else.
						ctx = ctx.WithFormatSpecifiers(successResult.FormatSpecifiers);
					}

					// TypeExecutionData carries thisObj, binding the generated method to the
					// object rather than to a stack frame.
					return ExecuteMethod(ctx, exp, successResult.Assembly, successResult.TypeName, successResult.MethodName,
						(method, body, assembly) => new TypeExecutionData<TValue>(myMetadataHolder.MetadataLoader, method, body, assembly, thisObj));

				default:
					throw new ArgumentException("Invalid result");
			}
		}

		public override ValueReference<TContext, TType, TValue> Evaluate(TContext ctx, string exp, TType expectedType)
		{
			var frameState = myInfoProvider.GetFrameInfo(ctx);
			var invocationResult = myExpressionCompiler.CompileExpression(ctx, frameState, exp);

			switch (invocationResult)
			{
				case FailedResult failedResult:
					throw new EvaluatorException(failedResult.ErrorMessage);

				case SuccessResult successResult:
					if (successResult.FormatSpecifiers != null)
					{
						ctx = ctx.WithFormatSpecifiers(successResult.FormatSpecifiers);
					}

					// MethodExecutionData carries the frame's module and method token, tying the
					// generated code to the frame being inspected.
					var value = ExecuteMethod(ctx, exp, successResult.Assembly, successResult.TypeName, successResult.MethodName,
						(method, body, assembly) => new MethodExecutionData(myMetadataHolder.MetadataLoader, method, body, assembly, frameState.Module, frameState.MethodToken));

					// A null result from the executor is treated as a void return and gets a
					// void-return literal; otherwise the value is wrapped as a target object
					// literal.
					return value != null ? LiteralValueReference.CreateTargetObjectLiteral(Adapter, ctx, exp, value) : LiteralValueReference.CreateVoidReturnLiteral(Adapter, ctx, exp);

				default:
					// Unlike EvaluateInTypeContext, which throws ArgumentException, an
					// unrecognized result kind yields null here.
					return null;
			}
		}

		private TValue ExecuteMethod(
			TContext context,
			string exp,
			byte[] assembly,
			string typeName,
			string methodName,
			Func<IMetadataMethod, IMethodBody, byte[], ExecutionDataBase> executionDataProvider)
		{
			IMetadataAccess access;

			// Metadata is read from the raw assembly bytes through a stream, while method bodies
			// are read from a second view over the same array, wrapped as an UnmanagedBlob below.
			using (var stream = new MemoryStream(assembly))
			{
				access = new ILReaderMetadataAccess(stream, null, DateTime.Now, null);
			}

			var metadataAssemblyModule = myMetadataHolder.MetadataLoader.LoadAssemblyModule(null, access, MetadataToken.Nil, info => true, true, null);

			using (var assemblyMetadataReader = new ImageBodyReader(metadataAssemblyModule, new UnmanagedBlob(UnmanagedBlock.FromArray(assembly))))
			{
				// The generated type is looked up by its qualified name; a missing or unresolved
				// type is reported through Assertion.Fail.
				var classType = metadataAssemblyModule.GetTypeFromQualifiedName(typeName, false) as IMetadataClassType;
				if (classType == null || !classType.IsResolved)
				{
					Assertion.Fail("Type " + typeName + " is not found in generated assembly");
				}

				var type = classType.Type;

				// The first method with the given name wins, so the generated type is expected not
				// to overload it.
				var method = type.GetMethods().FirstOrDefault(m => m.Name == methodName);
				if (method == null)
				{
					Assertion.Fail("Method " + methodName + " is not found in generated type " + typeName);
				}

				var body = assemblyMetadataReader.GetMethodBody(method);
				if (body == null)
				{
					Assertion.Fail("There is no IL method body inside generated assembly");
				}

				// The IL listing is built only when trace logging is on, so its rendering cost is
				// paid only when it will be written.
				if (myLogger.IsTraceEnabled())
				{
					var debugInfo = new StringBuilder();
					debugInfo.AppendLine("Evaluating expression: " + exp);
					debugInfo.AppendLine($"Generated method: {method}");
					debugInfo.AppendLine("IL code:");
					foreach (var instruction in body.Instructions)
					{
						debugInfo.AppendLine("\t" + IlRenderer.GetInstructionString(instruction));
					}

					myLogger.Trace(debugInfo.ToString());
				}

				// The catch order matters because both specific exceptions derive from
				// InterpreterException. Expected exceptions become a synthetic exception with the
				// wrapped exception's type name and message; a VerificationError, for example,
				// surfaces as System.Security.VerificationException. Internal errors are logged as
				// warnings and prefixed with "Debugger internal error: ". Any other interpreter
				// exception keeps its plain message.
				try
				{
					var executionData = executionDataProvider(method, body, assembly);
					return myILCodeExecutor.ExecuteMethod(context, executionData);
				}
				catch (ExpectedInterpreterException ex)
				{
					myLogger.Trace(ex);
					throw new SyntheticEvaluatorExceptionThrownException(ex.RealException.GetType().FullName, ex.RealException.Message);
				}
				catch (InternalInterpreterException ex)
				{
					myLogger.Warn(ex);
					throw new EvaluatorException("Debugger internal error: " + ex.Message);
				}
				catch (InterpreterException ex)
				{
					myLogger.Trace(ex);
					throw new EvaluatorException(ex.Message);
				}
			}
		}
	}
}
