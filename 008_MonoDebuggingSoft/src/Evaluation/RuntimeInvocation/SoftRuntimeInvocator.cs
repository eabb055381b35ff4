/*
 * Handles the two steps of a call by name in the debuggee. SoftMethodResolver gathers same-named
 * methods up the type chain and lets the overload engine choose one. SoftRuntimeInvocator takes
 * that ResolutionResult, shapes the arguments to the chosen signature, and runs the call
 * synchronously through the adaptor within the evaluation timeout.
 */
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.OverloadResolution;
using Mono.Debugging.Evaluation.RuntimeInvocation;

namespace Mono.Debugging.Soft.Evaluation.RuntimeInvocation
{
  /// <summary>
  /// Calls a method by name in the debuggee: the overload is picked among the type's methods (and its base types')
  /// by C#'s rules, then called on the evaluation's thread.
  /// </summary>
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftRuntimeInvocator : RuntimeInvocator<SoftEvaluationContext, TypeMirror, Value>
  {
    public SoftRuntimeInvocator([NotNull] SoftDebuggerAdaptor adapter, [NotNull] ILogger logger) : base(adapter, logger)
    {
    }

    public override InvocationResult<Value> RuntimeInvoke(SoftEvaluationContext ctx, InvocationInfo<Value> invocationInfo)
    {
      // The cast expects the result of SoftMethodResolver; without a selected candidate the call
      // cannot go on.
      var resolution = (ResolutionResult<TypeMirror, MethodMirror>) invocationInfo.ResolutionResult;
      var candidate = resolution.SelectedCandidate ?? throw new EvaluatorException("No method was selected for the call");
      var method = candidate.Method;
      // Method type arguments from resolution close a generic method before its parameters are
      // read.
      if (resolution.MethodTypeArguments.Length > 0)
        method = method.MakeGenericMethod(resolution.MethodTypeArguments);

      var parameters = method.GetParameters();
      var arguments = invocationInfo.Arguments;
      // Params calls pack the trailing arguments into one debuggee array of the params element
      // type. For example, Format(string, params object[]) called with three arguments gives
      // fixedCount 1, an array of two, and the argument list [format, array].
      if (invocationInfo.ParamsInvocation)
      {
        var fixedCount = parameters.Length - 1;
        var elementType = parameters[fixedCount].ParameterType.GetElementType();
        var rest = Adapter.CreateArray(ctx, elementType, arguments.Skip(fixedCount).ToArray());
        arguments = arguments.Take(fixedCount).Concat(new[] {rest}).ToArray();
      }
      // Primitive arguments are converted to the declared parameter type where possible, so int 5
      // passed to a long parameter becomes long 5; a failed conversion, a null primitive or an
      // argument beyond the parameter list is passed as is.
      arguments = arguments.Select((x, i) => i < parameters.Length && x is PrimitiveValue primitive && primitive.Value != null
        ? Adapter.TryConvert(ctx, x, parameters[i].ParameterType) ?? x
        : x).ToArray();

      // A static call has no this, so the type the method was found on is the target; the Mirror
      // cast only gives both operands one type.
      var owner = invocationInfo.This ?? (Mirror) candidate.OwnerType;
      var call = new SoftMethodCall(Logger, ctx, method, owner, arguments, true);
      var adapter = (SoftDebuggerAdaptor) Adapter;
      // An exception thrown in the debuggee comes back in the result and is rethrown here;
      // otherwise the return value and out arguments are passed on.
      var result = ((SoftOperationResult) adapter.InvokeSync(call, ctx.Options.EvaluationTimeout)).ThrowIfException(adapter, ctx);
      return new InvocationResult<Value>(result.Result, result.OutArgs);
    }
  }

  /// <summary>
  /// Picks the method a call by name means among the type's methods of that name and those of its base types.
  /// </summary>
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftMethodResolver : IDebuggerMethodResolver<SoftEvaluationContext, TypeMirror>
  {
    private readonly IOverloadResolutionEngine<TypeMirror, MethodMirror> myEngine;

    public SoftMethodResolver([NotNull] IOverloadResolutionEngine<TypeMirror, MethodMirror> engine)
    {
      myEngine = engine;
    }

    public IResolutionResult ResolveMethod(SoftEvaluationContext ctx, TypeMirror type, string methodName, TypeMirror[] typeArguments,
      TypeMirror[] argumentTypes, bool isStatic)
    {
      // DeclaredOnly keeps each level to its own methods, so the walk up the base types adds each
      // method once, tagged with the type where it was found.
      var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
      var candidates = new System.Collections.Generic.List<ResolutionMethodInfo<TypeMirror, MethodMirror>>();
      // Constructors are not inherited, so for ".ctor" the walk stops after the type itself.
      for (var current = type; current != null; current = methodName == ".ctor" ? null : current.BaseType)
      {
        // From protocol 2.7 the runtime filters by name and flags; older runtimes return all
        // methods, which are filtered here by name and static-ness only.
        var methods = current.VirtualMachine.Version.AtLeast(2, 7)
          ? current.GetMethodsByNameFlags(methodName, flags, false)
          : current.GetMethods().Where(x => x.Name == methodName && x.IsStatic == isStatic).ToArray();
        candidates.AddRange(methods.Select(x => new ResolutionMethodInfo<TypeMirror, MethodMirror>(x, current)));
      }
      var arguments = argumentTypes.Select(x => new ResolutionArgumentInfo<TypeMirror>(x)).ToArray();
      return myEngine.Resolve(candidates.ToArray(), typeArguments, arguments);
    }
  }
}
