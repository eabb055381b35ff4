/*
 * Runs a method inside the debuggee for an overload that has already been resolved. It takes the
 * selected candidate from the resolution result, maps its owner type and generic arguments to
 * debugger types, adjusts the receiver, and builds one value per declared parameter. Arguments go
 * through three passes: copying the supplied values, with any params tail packed into an array,
 * then filling empty slots with declared defaults, then converting each value to its parameter
 * type. The call itself is given to CorValue.Create as a delegate, which finds the function by
 * token in the declaring type's module and calls ctx.RuntimeInvoke.
 */
using System;
using System.Linq;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Mono.Debugging.Autofac;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.OverloadResolution;
using Mono.Debugging.Evaluation.RuntimeInvocation;
using Mono.Debugging.Win32.Metadata;
using Mono.Debugging.Win32.OverloadResolution;

namespace Mono.Debugging.Win32.RuntimeInvocation
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorRuntimeInvocator : RuntimeInvocator<CorEvaluationContext, ICorDebugType, ICorValue>
  {
    private readonly CorDebuggerEntityProperties entityProperties;
    private readonly CorDebuggerMetadataBinder metadataBinder;

    public new CorObjectAdaptor Adapter => ((CorObjectAdaptor)base.Adapter);

    public CorRuntimeInvocator(
      CorObjectAdaptor adapter,
      CorDebuggerEntityProperties entityProperties,
      CorDebuggerMetadataBinder metadataBinder, ILogger logger) : base(adapter, logger)
    {
      this.entityProperties = entityProperties;
      this.metadataBinder = metadataBinder;
    }

    public override InvocationResult<ICorValue> RuntimeInvoke(CorEvaluationContext ctx, InvocationInfo<ICorValue> invocationInfo)
    {
      var resolutionResult = (ResolutionResult<IMetadataType, IMetadataMethod>)invocationInfo.ResolutionResult;
      // Only a successful resolution has a SelectedCandidate to read, so any other result throws
      // before anything is sent to the debuggee.
      if (!resolutionResult.IsSuccess()) throw new InvalidOperationException("Invalid resolution result");
      var resolutionMethodInfo = resolutionResult.SelectedCandidate;
      var method = resolutionMethodInfo.Method;
      var declaringType = metadataBinder.ToDebuggerType(ctx, resolutionMethodInfo.OwnerType);
      var module = declaringType.GetCorTypeModule(ctx);
      // The type's generic arguments are kept twice: as debugger types for the call and the params
      // element type, and as metadata types for argument conversion.
      var typeGenericArguments = declaringType.TypeParametersOnlyObject();
      var metadataTypeGenericArguments = typeGenericArguments.ConstructMetadataTypes(ctx.Session);
      var methodGenericArguments = resolutionResult.MethodTypeArguments.ConstructCorTypes(Adapter.EmptyTypeArray, Adapter.EmptyTypeArray, ctx);
      
      var thisArg = invocationInfo.This;
      if (thisArg != null)
      {
        // A reference receiver for a Nullable owner is replaced by its real object. A value-type
        // receiver for any other owner is boxed. All other receivers are passed unchanged.
        if (thisArg.Value.Is<ICorDebugReferenceValue>() && resolutionResult.SelectedCandidate.OwnerType.IsNullable())
          thisArg = SimpleCorValue.Create(thisArg.GetRealObject(ctx));
        else if (Adapter.IsValueType(ctx, thisArg) && !resolutionResult.SelectedCandidate.OwnerType.IsNullable())
          thisArg = thisArg.Box(Adapter, ctx);
      }
      var parameters = method.Parameters;
      // Parameter types have the candidate's and the method's type parameters substituted, and
      // both the default-value pass and the conversion pass read them.
      var parameterTypes = parameters.Select(parameter => entityProperties.SubstituteAllTypeParameters(resolutionResult.SelectedCandidate, parameter.Type, resolutionResult.MethodTypeArguments)).ToArray();
      // The order is required: defaults only fill slots that copying left empty, and conversion
      // reads every slot, so it must run last.
      var argValues = CopyInvocationArguments(ctx, invocationInfo, parameters, typeGenericArguments, methodGenericArguments);
      CreateDefaultParameters(ctx, invocationInfo, argValues, parameters, resolutionResult, parameterTypes);
      ConvertInvocationArguments(ctx, parameterTypes, metadataTypeGenericArguments, argValues, parameters, resolutionResult);
      var res = CorValue.Create(()=>
      {
        var function = module.GetFunctionFromToken(method.Token.Value);
        var corArgs = new ICorDebugValue[argValues.Length];
        for (int index = 0; index < corArgs.Length; index++)
          corArgs[index] = argValues[index].Value;
        // Generic arguments go as one array, with the declaring type's arguments before the
        // method's own.
        return ctx.RuntimeInvoke(CorMethodCall.FunctionOrClass.FromFunction(function),
          typeGenericArguments.Concat(methodGenericArguments).ToArray(),
          thisArg?.Value, corArgs);
      });
      return new InvocationResult<ICorValue>(res);
    }

    /// <summary>
    /// Fills slots from the supplied argument count up to the parameter count. For example, with 3
    /// parameters and 1 supplied argument, slots 1 and 2 come from defaults. In a params call the
    /// last slot is skipped because it already holds the packed array.
    /// </summary>
    private void CreateDefaultParameters(CorEvaluationContext ctx, InvocationInfo<ICorValue> invocationInfo, ICorValue[] argValues, IMetadataParameter[] parameters, ResolutionResult<IMetadataType, IMetadataMethod> resolutionResult, IMetadataType[] parameterTypes)
    {
      for (int index = invocationInfo.Arguments.Length; index < argValues.Length; index++)
      {
        if (invocationInfo.ParamsInvocation && index == argValues.Length - 1)
          continue;
        IMetadataParameter parameter = parameters[index];
        // A missing argument for a parameter with no default cannot be made up, so the call is
        // refused.
        if (!parameter.HasDefaultValue) throw new InvalidOperationException("Supplied count of arguments is less than method parameter count");
        object defaultValue = parameter.GetDefaultValue();
        // A null default becomes a typed null of the parameter's type rather than an untyped
        // value.
        if (defaultValue == null)
        {
          IMetadataType effectiveParameterType = entityProperties.SubstituteAllTypeParameters(resolutionResult.SelectedCandidate, parameterTypes[index], resolutionResult.MethodTypeArguments);
          ICorDebugType corType = CorMetadataUtil.ConstructCorType(effectiveParameterType, ctx);
          argValues[index] = Adapter.CreateNullValue(ctx, corType);
        }
        else
        {
          argValues[index] = Adapter.CreateValue(ctx, defaultValue);
        }
      }
    }

    private void ConvertInvocationArguments(CorEvaluationContext ctx, IMetadataType[] parameterTypes, IMetadataType[] metadataTypeGenericArguments, ICorValue[] argValues, IMetadataParameter[] parameters, ResolutionResult<IMetadataType, IMetadataMethod> resolutionResult)
    {
      // Each slot goes through general conversion first and numeric conversion second, and the
      // result is written back in place.
      for (int index = 0; index < parameters.Length; index++)
      {
        ICorValue argValue = argValues[index];
        IMetadataType parameterType = parameterTypes[index];
        argValue = Adapter.ConvertArgIfNeeded(ctx, argValue, parameterType, metadataTypeGenericArguments, resolutionResult.MethodTypeArguments);
        argValue = Adapter.ConvertNumericArgIfNeeded(ctx, argValue, parameterType);
        argValues[index] = argValue;
      }
    }

    /// <summary>
    /// Returns an array sized to the parameter count. Without params, supplied arguments fill the
    /// leading slots and the rest stay null for CreateDefaultParameters.
    /// </summary>
    private ICorValue[] CopyInvocationArguments(CorEvaluationContext ctx,
      InvocationInfo<ICorValue> info, IMetadataParameter[] parameters,
      ICorDebugType[] typeGenericArguments, ICorDebugType[] methodGenericArguments)
    {
      var result = new ICorValue[parameters.Length];
      if (!info.ParamsInvocation)
      {
        for (int i = 0; i < info.Arguments.Length; i++)
          result[i] = info.Arguments[i];
        return result;
      }

      // The leading arguments map one to one onto the non-params parameters. With 3 parameters and
      // 5 arguments, slots 0 and 1 are copied and arguments 2 to 4 go into a 3-element array. With
      // 3 parameters and 1 argument, only slot 0 is copied and the array is empty.
      for (int i = 0; i < Math.Min(info.Arguments.Length, parameters.Length - 1); i++)
        result[i] = info.Arguments[i];

      var paramArray = new ICorValue[Math.Max(0, info.Arguments.Length - parameters.Length + 1)];
      for (int i = parameters.Length - 1; i < info.Arguments.Length; i++)
        paramArray[i - parameters.Length + 1] = info.Arguments[i];

      // Yields null when the last parameter is not an array type; otherwise its element type is
      // built with the given generic arguments.
      var paramArrayType = (parameters[parameters.Length - 1].Type as IMetadataArrayType)?.ElementType
        .ConstructCorType(typeGenericArguments, methodGenericArguments, ctx);
      // In that case a warning is logged and a typed null is passed in the params slot instead of
      // an array.
      if (paramArrayType == null)
      {
        var methodName = ((IMetadataTypeMember) ((ResolutionResult<IMetadataType, IMetadataMethod>) info.ResolutionResult).SelectedCandidate.Method).Name;
        var actualType = parameters[parameters.Length - 1].Type.FullName;
        ILoggerEx.Warn(Logger, "Type of last parameter of method '" + methodName + "' with params is not an array: actual type is '" + actualType + "'");
        result[result.Length - 1] = Adapter.CreateNullValue(ctx, parameters[parameters.Length - 1].Type.ConstructCorType(ctx));
      }
      else
      {              
        result[result.Length - 1] = Adapter.CreateArray(ctx, paramArrayType, paramArray);
      }

      return result;
    }
  }
}
