/*
 * Represents a property or indexer of a debuggee object as a value the evaluator can read and
 * write. Reads call the getter inside the target process through RuntimeInvoke, and writes call
 * the setter the same way. The constructor resolves the declaring module and the access flags
 * once. GetValue converts index arguments to the getter's parameter types and caches the result.
 * SetValue puts the new value after the index arguments. Type and Name are derived for display,
 * and Type avoids a target call when invocation is disallowed.
 */
using System;
using System.Text;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Metadata.Reader.API;
using Mono.Debugging.Client;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Win32.Utils;

namespace Mono.Debugging.Win32
{
  internal class PropertyReference : ValueReference<CorEvaluationContext, ICorDebugType, ICorValue>
  {
    private readonly IMetadataProperty prop;
    private readonly ICorValue thisobj;
    private readonly ICorValue[] index;
    private readonly ICorDebugModule module;
    private readonly ICorDebugType declaringType;
    private readonly ObjectValueFlags flags;
    /// <summary>
    /// Holds the first getter result. Once it is set, GetValue returns it on every later call
    /// without invoking the getter again.
    /// </summary>
    private ICorValue cachedValue;

    public PropertyReference(CorObjectAdaptor adapter, CorEvaluationContext ctx, IMetadataProperty prop, ICorValue thisobj, ICorDebugType declaringType)
      : this(adapter, ctx, prop, thisobj, declaringType, null)
    {
    }

    public PropertyReference(CorObjectAdaptor adapter, CorEvaluationContext ctx, IMetadataProperty prop, ICorValue thisobj, ICorDebugType declaringType, ICorValue[] index)
      : base(adapter, ctx)
    {
      this.prop = prop;
      this.declaringType = declaringType;
      // The module is resolved once here because both accessors are looked up in it by token.
      this.module = declaringType.GetCorTypeModule(ctx);
      this.index = index;
      // A static getter takes no instance, so thisobj stays null and null is passed as the target
      // object on each invoke.
      if (!prop.Getter.IsStatic)
        this.thisobj = thisobj;
      this.flags = PropertyReference.GetFlags(prop);
    }

    public override ICorDebugType Type
    {
      get
      {
        CorDebugUtil.AssertMTA();
        if (this.prop.Getter == null)
          return null;
        // When target invocation is disallowed, the type is built from the property's metadata
        // signature and the getter never runs. When invocation is allowed, reading Value runs or
        // reuses the getter to get the exact runtime type.
        if (!this.Context.Options.AllowTargetInvoke)
        {
          ICorDebugType[] typeArgs = ICorDebugTypeEx.TypeParametersOnlyObject(this.declaringType);
          ICorDebugType[] methodArgs = base.Adapter.EmptyTypeArray;
          return this.prop.Type.ConstructCorType(typeArgs, methodArgs, this.Context);
        }
        return ICorDebugValueEx.GetExactType(this.Value.Value);
      }
    }

    public override ICorDebugType DeclaringType => this.declaringType;

    public override ICorValue GetValue(CorEvaluationContext ctx)
    {
      if (this.cachedValue != null)
        return this.cachedValue;
      // The lambda captures ctx from this first call. Later calls with a different ctx still get
      // back this same cached wrapper.
      this.cachedValue = CorValue.Create(() =>
      {
        CorObjectAdaptor corObjectAdaptor = (CorObjectAdaptor) base.Adapter;
        CorDebugUtil.AssertMTA();
        IMetadataMethod getter = this.prop.Getter;
        if (getter == null)
          return null;
        ICorDebugValue[] arguments;
        ICorDebugType[] typeParams = ICorDebugTypeEx.TypeParametersOnlyObject(this.declaringType);
        IMetadataType[] typeArgs = typeParams.ConstructMetadataTypes(ctx.Session);
        // Index values are converted by position, so index value i is matched against getter
        // parameter i.
        if (this.index != null)
        {
          arguments = new ICorDebugValue[this.index.Length];
          IMetadataParameter[] parameters = getter.Parameters;
          for (int index = 0; index < this.index.Length; ++index)
            arguments[index] = corObjectAdaptor.ConvertArgIfNeeded(ctx, this.index[index], parameters[index].Type, typeArgs, CorMetadataUtil.EmptyMetadataTypes).Value;
        }
        else
          arguments = new ICorDebugValue[0];
        // The getter's metadata token is mapped to a runtime function in the declaring module.
        ICorDebugFunction functionFromToken = ICorDebugModuleEx.GetFunctionFromToken(this.module, getter.Token.Value);
        return ctx.RuntimeInvoke(CorMethodCall.FunctionOrClass.FromFunction(functionFromToken), typeParams, this.thisobj != null ? this.thisobj.Value : null, arguments);
      });
      return this.cachedValue;
    }

    public override void SetValue(CorEvaluationContext ctx, ICorValue value)
    {
      CorDebugUtil.AssertMTA();
      CorObjectAdaptor corObjectAdaptor = (CorObjectAdaptor) base.Adapter;
      IMetadataMethod setter = this.prop.Setter;
      // A read-only property throws here before any target call is made.
      if (setter == null)
        throw new InvalidOperationException("Property is read only");
      ICorDebugFunction functionFromToken = ICorDebugModuleEx.GetFunctionFromToken(this.module, setter.Token.Value);
      ICorDebugValue[] arguments;
      IMetadataParameter[] parameters = setter.Parameters;
      ICorDebugType[] typeParams = ICorDebugTypeEx.TypeParametersOnlyObject(this.declaringType);
      IMetadataType[] typeArgs = typeParams.ConstructMetadataTypes(ctx.Session);
      // The new value always goes in the last slot. With two index values the array has three
      // entries, and the value is converted to the type of parameters[2]. For a plain property the
      // array has one slot.
      if (this.index == null)
      {
        arguments = new ICorDebugValue[1];
      }
      else
      {
        arguments = new ICorDebugValue[this.index.Length + 1];
        for (int index = 0; index < this.index.Length; ++index)
          arguments[index] = corObjectAdaptor.ConvertArgIfNeeded(ctx, this.index[index], parameters[index].Type, typeArgs, CorMetadataUtil.EmptyMetadataTypes).Value;
      }
      arguments[arguments.Length - 1] = corObjectAdaptor.ConvertArgIfNeeded(ctx, value, parameters[parameters.Length - 1].Type, typeArgs, CorMetadataUtil.EmptyMetadataTypes).Value;
      ctx.RuntimeInvoke(CorMethodCall.FunctionOrClass.FromFunction(functionFromToken), typeParams, this.thisobj != null ? this.thisobj.Value : null, arguments);
    }

    public override ICorValue Value
    {
      get => this.GetValue(this.Context);
      set => this.SetValue(this.Context, value);
    }

    public override string Name
    {
      get
      {
        CorDebugUtil.AssertMTA();
        // An indexer is named by its arguments. For example, two values presented as 1 and 2 give
        // [1,2]. A comma is added only once the builder holds more than the opening bracket.
        if (this.index != null)
        {
          StringBuilder stringBuilder = new StringBuilder("[");
          foreach (ICorValue v in this.index)
          {
            if (stringBuilder.Length > 1)
              stringBuilder.Append(",");
            stringBuilder.Append((string) base.Adapter.ValuePresenter.TargetValueToPresentation(this.Context, v));
          }
          stringBuilder.Append("]");
          return stringBuilder.ToString();
        }
        return this.prop.Name;
      }
    }

    /// <summary>
    /// Builds display flags from the getter, or from the setter when there is no getter. A missing
    /// setter adds ReadOnly, and a static accessor adds Global.
    /// </summary>
    internal static ObjectValueFlags GetFlags(IMetadataProperty prop)
    {
      ObjectValueFlags objectValueFlags = ObjectValueFlags.Property;
      IMetadataMethod getter = prop.Getter;
      IMetadataMethod setter = prop.Setter;
      IMetadataMethod accessor = getter ?? setter;
      if (setter == null)
        objectValueFlags |= ObjectValueFlags.ReadOnly;
      if (accessor.IsStatic)
        objectValueFlags |= ObjectValueFlags.Global;
      // The checks run from most to least specific. Family-and-assembly maps to Internal alone,
      // and family-or-assembly maps to both Protected and Internal.
      if (accessor.IsFamilyAndAssembly)
        objectValueFlags |= ObjectValueFlags.Internal;
      else if (accessor.IsFamilyOrAssembly)
        objectValueFlags |= ObjectValueFlags.Protected | ObjectValueFlags.Internal;
      else if (accessor.IsFamily)
        objectValueFlags |= ObjectValueFlags.Protected;
      else if (accessor.IsPublic)
        objectValueFlags |= ObjectValueFlags.Public;
      else
        objectValueFlags |= ObjectValueFlags.Private;
      return objectValueFlags;
    }

    public override ObjectValueFlags Flags => this.flags;

    /// <summary>
    /// Evaluating needs permission to invoke in the target as well as SafeToEvaluate, because
    /// reading the property runs its getter.
    /// </summary>
    protected override bool CanEvaluate(Client.DebuggerOptions.IEvaluationOptions options) => options.AllowTargetInvoke && this.SafeToEvaluate;
  }
}
