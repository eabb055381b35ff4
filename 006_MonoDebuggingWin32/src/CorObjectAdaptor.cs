/*
 * Adapts ICorDebug values and types to the evaluator's generic object-adaptor interface. Values
 * are ICorValue wrappers around ICorDebugValue. Most queries first take the object GetRealObject
 * yields and classify it with COM interface queries. Type questions convert the runtime type to a
 * metadata type with CorMetadataUtil and read module metadata. New values are created through the
 * context's eval object or session helpers. Frames give locals from the method's symbol scopes and
 * parameters from its metadata. Members are the fields of a type and its bases below
 * System.Object. Collaborators such as the invocator, presenter and reference factory are set
 * through injected properties after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using JetBrains.UI.Interop;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend;
using Mono.Debugging.Client;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Client.Events;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.EvaluatorExceptions;
using Mono.Debugging.Evaluation.Presentation;
using Mono.Debugging.Evaluation.RuntimeInvocation;
using Mono.Debugging.Utils;
using Mono.Debugging.Win32.Utils;
using Mono.Debugging.Win32.Utils.IntermediateLanguage;

namespace Mono.Debugging.Win32
{
  /// <summary>
  /// The evaluator's view of ICorDebug values and types: reads, creates and converts them, and lists their members
  /// through the modules' metadata.
  /// </summary>
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorObjectAdaptor : IObjectValueAdaptor<CorEvaluationContext, ICorDebugType, ICorValue>
  {
    public CorObjectAdaptor([NotNull] CorDebuggerSession session, [NotNull] ILogger logger)
    {
      Session = session;
      Logger = logger;
    }

    [NotNull] public CorDebuggerSession Session { get; }
    public ILogger Logger { get; }

    [Injected] public IMetadataObjectAdapter<CorEvaluationContext, ICorDebugType, ICorValue> MetadataObjectAdapter { get; set; }
    [Injected] public IRuntimeInvocator<CorEvaluationContext, ICorDebugType, ICorValue> Invocator { get; set; }
    [Injected] public IDebuggerMethodResolver<CorEvaluationContext, ICorDebugType> MethodResolver { get; set; }
    [Injected] public IValuePresenter<CorEvaluationContext, ICorDebugType, ICorValue> ValuePresenter { get; set; }
    [Injected] public IExpressionEvaluators<CorEvaluationContext, ICorDebugType, ICorValue> Evaluators { get; set; }
    [Injected] public CorSpecialSymbolHelper SpecialSymbolHelper { get; set; }
    [Injected] public CorValueReferenceFactory ReferenceFactory { get; set; }

    public PrioritizedMembersManager PrioritizedMembersManager => Session.PrioritizedMembersManager;
    /// <summary>
    /// Shared empty arrays, returned or passed wherever no types or values apply.
    /// </summary>
    public ICorDebugType[] EmptyTypeArray { get; } = new ICorDebugType[0];
    public ICorValue[] EmptyValueArray { get; } = new ICorValue[0];

    IDebuggerSessionInternal<CorEvaluationContext, ICorDebugType, ICorValue> IObjectValueAdaptor<CorEvaluationContext, ICorDebugType, ICorValue>.Session => Session;

    public event EventHandler<BusyStateEventArgs> BusyStateChanged;

    #region Values

    public bool IsNull(CorEvaluationContext ctx, ICorValue val)
    {
      // A wrapper with no underlying value counts as null. So does a reference value whose IsNull
      // reports true; a value that is not a reference is never null.
      var value = val?.Value;
      if (value == null) return true;
      return value.QI<ICorDebugReferenceValue>() is { } reference && reference.IsNull();
    }

    /// <summary>
    /// Element type of the object GetRealObject yields for the value, not of the wrapper value
    /// itself.
    /// </summary>
    private static CorElementType RealType(CorEvaluationContext ctx, ICorValue val) => val.Value.GetRealObject(ctx).Type();

    public bool IsPrimitive(CorEvaluationContext ctx, ICorValue val)
    {
      var type = RealType(ctx, val);
      // The range BOOLEAN..R8 covers bool, char, the fixed-size integers and the two floats, in
      // CorElementType order. Native int/uint (I, U) and strings are added explicitly.
      return type >= CorElementType.ELEMENT_TYPE_BOOLEAN && type <= CorElementType.ELEMENT_TYPE_R8 ||
             type == CorElementType.ELEMENT_TYPE_I || type == CorElementType.ELEMENT_TYPE_U || type == CorElementType.ELEMENT_TYPE_STRING;
    }

    /// <summary>
    /// Reads the value's own element type without resolving it, so the pointer itself is what is
    /// tested.
    /// </summary>
    public bool IsPointer(CorEvaluationContext ctx, ICorValue val) => val.Value.Type() == CorElementType.ELEMENT_TYPE_PTR;
    public bool IsString(CorEvaluationContext ctx, ICorValue val) => RealType(ctx, val) == CorElementType.ELEMENT_TYPE_STRING;
    public bool IsArray(CorEvaluationContext ctx, ICorValue val) => val.Value.GetRealObject(ctx).QI<ICorDebugArrayValue>() != null;
    public bool IsEnum(CorEvaluationContext ctx, ICorValue val) => val.Value.IsEnum(ctx);
    /// <summary>
    /// Primitive element types count as value types although the runtime reports them with their
    /// own element type rather than VALUETYPE.
    /// </summary>
    public bool IsValueType(ICorDebugType type) => type.GetElementType() == CorElementType.ELEMENT_TYPE_VALUETYPE || IsPrimitiveElement(type.GetElementType());
    public bool IsValueType(CorEvaluationContext context, ICorValue value) => IsValueType(value.Value.GetExactType());
    public bool IsClass(CorEvaluationContext ctx, ICorDebugType type) => type.GetElementType() == CorElementType.ELEMENT_TYPE_CLASS;
    public bool IsClassInstance(CorEvaluationContext ctx, ICorValue val) => val.Value.GetRealObject(ctx).QI<ICorDebugObjectValue>() != null;

    /// <summary>
    /// Same range as IsPrimitive, but without strings; these are the element types whose values are
    /// read and written as raw generic values.
    /// </summary>
    private static bool IsPrimitiveElement(CorElementType type) =>
      type >= CorElementType.ELEMENT_TYPE_BOOLEAN && type <= CorElementType.ELEMENT_TYPE_R8 || type == CorElementType.ELEMENT_TYPE_I || type == CorElementType.ELEMENT_TYPE_U;

    public ICorDebugType GetValueType(CorEvaluationContext ctx, ICorValue val) => val.Value.GetExactType();
    public string GetValueTypeName(CorEvaluationContext ctx, ICorValue val) => GetTypeName(ctx, GetValueType(ctx, val));
    /// <summary>
    /// Identity is the address of the resolved object, found with a null context; a missing value
    /// maps to 0.
    /// </summary>
    public long GetValueId(ICorValue value) => value?.Value == null ? 0 : (long) value.Value.GetRealObject(null).GetAddress();

    public object TargetObjectToObject(CorEvaluationContext ctx, ICorValue obj)
    {
      // The order matters. Strings are read through the string adaptor, primitive generic values
      // give their raw value, and enums recurse on their underlying value. Anything else is
      // returned as the resolved ICorDebugValue itself. For example, an enum whose underlying int
      // is 3 is rewrapped, and the recursive call turns it into 3.
      if (IsNull(ctx, obj)) return null;
      var real = obj.Value.GetRealObject(ctx);
      if (real.QI<ICorDebugStringValue>() != null) return CreateStringAdaptor(ctx, obj).Value;
      if (real.QI<ICorDebugGenericValue>() is { } generic && IsPrimitiveElement(real.Type())) return generic.GetValue();
      if (real.IsEnum(ctx)) return TargetObjectToObject(ctx, SimpleCorValue.Create(real.GetEnumUnderlyingValue(ctx)));
      return real;
    }

    public decimal? ObjectToDecimal(CorEvaluationContext ctx, ICorValue obj)
    {
      var value = TargetObjectToObject(ctx, obj);
      // Strings are IConvertible but are excluded, so "12" does not become 12m; results that are
      // not convertible give null.
      return value is IConvertible convertible && !(value is string) ? convertible.ToDecimal(null) : null;
    }

    public ICorValue CreateValue(CorEvaluationContext ctx, object value)
    {
      // Strings are allocated in the debuggee through the session.
      if (value is string text) return SimpleCorValue.Create(Session.NewString(ctx, text));
      // Other values need a primitive element type. The eval object creates an empty value of that
      // type, and its raw contents are then set from the host object.
      var elementType = value.GetType().ToCorElementType();
      if (!IsPrimitiveElement(elementType)) throw new NotSupportedException($"Cannot create a value of {value.GetType()}");
      ctx.Eval.CreateValue(elementType, null, out var created).AssertSucceeded("eval.CreateValue()");
      created.GetRealObject<ICorDebugGenericValue>(ctx, true).SetValue(value);
      return SimpleCorValue.Create(created);
    }

    public ICorValue CreateValue(CorEvaluationContext ctx, ICorDebugType type, params ICorValue[] args)
    {
      // Takes the first non-static constructor with as many parameters as arguments; the parameter
      // types are not compared. If the type is not a metadata class, or no constructor matches,
      // the object is only allocated and no constructor runs.
      var constructor = type.GetMetadataType(Session) is IMetadataClassType classType
        ? classType.Type.GetMethods().FirstOrDefault(x => x.IsConstructor() && !x.IsStatic && x.Parameters.Length == args.Length)
        : null;
      if (constructor == null) return SimpleCorValue.Create(CorDebugTypeUtil.NewObjectNoConstructor(type, ctx));
      // The constructor's token is looked up in the module of the runtime type's class.
      var function = type.GetCorTypeModule(ctx).GetFunctionFromToken(constructor.Token.Value);
      // The instance is allocated first; the constructor then runs on it like an instance method.
      var instance = CorDebugTypeUtil.NewObjectNoConstructor(type, ctx);
      // Passes the class's generic arguments so a generic type's constructor runs with them. The
      // call's return value is ignored and the allocated instance is returned.
      ctx.RuntimeInvoke(CorMethodCall.FunctionOrClass.FromFunction(function), type.TypeParameters(true), instance, args.Select(x => x.Value).ToArray());
      return SimpleCorValue.Create(instance);
    }

    public ICorValue CreateNullValue(CorEvaluationContext ctx, ICorDebugType type)
    {
      // CreateValueForType yields a default value of the type, so a reference type gives a null
      // reference.
      ctx.Eval.QIStrong<ICorDebugEval2>().CreateValueForType(type, out var value).AssertSucceeded("eval.CreateValueForType()");
      return SimpleCorValue.Create(value);
    }

    public ICorValue CreateArray(CorEvaluationContext ctx, ICorDebugType type, ICorValue[] values)
    {
      // Elements are copied one by one into a new array of values.Length, each addressed by a
      // single index.
      var array = Session.NewParametrizedArray(ctx, type, values.Length);
      var arrayValue = array.GetRealObject<ICorDebugArrayValue>(ctx, true);
      for (var i = 0; i < values.Length; i++)
        values[i].Value.CopyTo(arrayValue.GetElement(new[] {i}), true);
      return SimpleCorValue.Create(array);
    }

    public ICorValue CreateByteArray(CorEvaluationContext ctx, byte[] values)
    {
      // A byte array is a one-dimensional ELEMENT_TYPE_U1 array with no class argument.
      var array = Session.NewArray(ctx, CorElementType.ELEMENT_TYPE_U1, null, values.Length);
      SetByteArray(ctx, SimpleCorValue.Create(array), values);
      return SimpleCorValue.Create(array);
    }

    public void SetByteArray(CorEvaluationContext ctx, ICorValue array, byte[] values)
    {
      // Each byte is written through the element's generic value; the array must hold at least
      // values.Length elements.
      var arrayValue = array.Value.GetRealObject<ICorDebugArrayValue>(ctx, true);
      for (var i = 0; i < values.Length; i++)
        arrayValue.GetElement(new[] {i}).QIStrong<ICorDebugGenericValue>().SetValue(values[i]);
    }

    public ICorValue GetBaseValue(CorEvaluationContext ctx, ICorValue val) => val;

    public ICorValue TryCast(CorEvaluationContext ctx, ICorValue val, ICorDebugType toType) =>
      IsAssignable(ctx, GetValueType(ctx, val), toType) ? val : null;

    public ICorValue Cast(CorEvaluationContext ctx, ICorValue obj, ICorDebugType targetType) =>
      TryCast(ctx, obj, targetType) ?? throw new EvaluatorException($"Cannot cast {GetValueTypeName(ctx, obj)} to {GetTypeName(ctx, targetType)}");

    public ICorValue TryConvert(CorEvaluationContext ctx, ICorValue obj, ICorDebugType targetType)
    {
      // Assignable values are returned unchanged. Otherwise only primitive targets are handled:
      // the metadata full name is looked up as a host type such as System.Int64. The value is read
      // into the host, converted with Convert.ChangeType and created again in the debuggee.
      // ChangeType throws OverflowException when the value does not fit, for example 300 to
      // System.Byte.
      if (IsAssignable(ctx, GetValueType(ctx, obj), targetType)) return obj;
      var source = TargetObjectToObject(ctx, obj);
      var target = targetType.GetMetadataType(Session);
      var clrType = Type.GetType(target.FullName, false);
      if (source is IConvertible && clrType != null && clrType.IsPrimitive)
        return CreateValue(ctx, System.Convert.ChangeType(source, clrType));
      return null;
    }

    public ICorValue Convert(CorEvaluationContext ctx, ICorValue obj, ICorDebugType targetType) =>
      TryConvert(ctx, obj, targetType) ?? throw new EvaluatorException($"Cannot convert {GetValueTypeName(ctx, obj)} to {GetTypeName(ctx, targetType)}");

    /// <summary>The argument converted to the parameter's type when the runtime would not take it as it is.</summary>
    public ICorValue ConvertArgIfNeeded(CorEvaluationContext ctx, ICorValue argValue, IMetadataType parameterType, IMetadataType[] typeArgs, IMetadataType[] methodArgs)
    {
      // Null arguments pass through. Only a value-type argument for a reference-type parameter is
      // changed: it is boxed, as for an int passed to an object parameter.
      if (argValue == null || IsNull(ctx, argValue)) return argValue;
      var argumentType = GetValueType(ctx, argValue).GetMetadataType(Session);
      if (parameterType.IsValueType() || !argumentType.IsValueType()) return argValue;
      return argValue.Box(this, ctx);
    }

    /// <summary>A primitive argument converted to the primitive type of the parameter (an int passed as a long).</summary>
    public ICorValue ConvertNumericArgIfNeeded(CorEvaluationContext ctx, ICorValue argValue, IMetadataType parameterType)
    {
      // Strings and non-primitive values are returned as they are. For a primitive parameter type
      // such as System.Int64, an int argument 7 is read as 7, changed to 7L and created again in
      // the debuggee. If the host types already match, the original value is kept.
      if (argValue == null || !IsPrimitive(ctx, argValue) || IsString(ctx, argValue)) return argValue;
      var clrType = Type.GetType(parameterType.FullName, false);
      if (clrType == null || !clrType.IsPrimitive) return argValue;
      var value = TargetObjectToObject(ctx, argValue);
      return value.GetType() == clrType ? argValue : CreateValue(ctx, System.Convert.ChangeType(value, clrType));
    }

    public ICollectionAdaptor<ICorDebugType, ICorValue> CreateArrayAdaptor(CorEvaluationContext ctx, ICorValue arr) => new ArrayAdaptor(ctx, arr);

    public IStringAdaptor CreateStringAdaptor(CorEvaluationContext ctx, ICorValue str) => new StringAdaptor(ctx, str);

    public int[] GetArrayDimensions(CorEvaluationContext ctx, ICorValue val) => CreateArrayAdaptor(ctx, val).GetDimensions();

    public IRawValue<ICorValue> ToRawValue(CorEvaluationContext ctx, IDebuggerHierarchicalObject source, ICorValue obj) =>
      CorRawValue.Create(this, ctx, obj);

    public string CallToString(CorEvaluationContext ctx, ICorValue obj)
    {
      // Strings are read directly without running code in the debuggee. Other objects run ToString
      // through the invocator, and a null result gives null.
      if (IsNull(ctx, obj)) return null;
      if (IsString(ctx, obj)) return CreateStringAdaptor(ctx, obj).Value;
      var result = Invocator.InvokeInstanceMethod(ctx, obj, "ToString").Result;
      return result == null ? null : CreateStringAdaptor(ctx, result).Value;
    }

    public ICorValue GetProxyObject(CorEvaluationContext ctx, ICorValue obj) => obj;

    public ICorValue GetPointerUnderlyingValue(CorEvaluationContext ctx, ICorValue obj) =>
      SimpleCorValue.Create(obj.Value.QIStrong<ICorDebugReferenceValue>().Dereference());

    public long GetPointerAddress(CorEvaluationContext ctx, ICorValue pointer)
    {
      // The reference's value is the address it holds, widened to long.
      pointer.Value.QIStrong<ICorDebugReferenceValue>().GetValue(out var address).AssertSucceeded("reference.GetValue()");
      return (long) address;
    }

    public ICorValue GetValueAtAddress(CorEvaluationContext ctx, ICorDebugType valueType, long address)
    {
      // Allocates a new value of the type and fills it from process memory at the address; that
      // value must be readable as an ICorDebugGenericValue.
      var value = CorDebugTypeUtil.NewObjectNoConstructor(valueType, ctx);
      value.GetRealObject<ICorDebugGenericValue>(ctx, true).ReadFromMemory(Session.CorProcess, address).AssertSucceeded("ReadFromMemory()");
      return SimpleCorValue.Create(value);
    }

    public uint GetSizeOfType(CorEvaluationContext ctx, ICorDebugType valueType) =>
      valueType.TryGetSizeOf(ctx.Thread.GetAppDomain(), out var size) ? (uint) size : throw new EvaluatorException("The size of the type is not known");

    public ICorValue LoadAssemblyFrom(CorEvaluationContext ctx, string location) =>
      Session.DebuggingHelper.LoadAssemblyFrom(ctx, location);

    public ICorValue LoadAssembly(CorEvaluationContext ctx, byte[] assembly) => Session.DebuggingHelper.LoadAssembly(ctx, assembly);

    /// <summary>Waits for the call as long as the timeout allows; one that does not end in time is aborted.</summary>
    public OperationResult<ICorValue> InvokeSync(AsyncOperationBase<ICorValue> operation, int timeout)
    {
      var task = operation.InvokeAsync();
      try
      {
        // A timeout of zero or less waits without limit (-1). On timeout the operation is aborted
        // before EvaluationTimeoutException is thrown; that exception is not an
        // AggregateException, so it passes the handler below.
        if (!task.Wait(timeout <= 0 ? -1 : timeout))
        {
          operation.Abort();
          throw new EvaluationTimeoutException();
        }
        return task.Result;
      }
      catch (AggregateException e)
      {
        // Task failures arrive wrapped in AggregateException. The inner exception after flattening
        // is rethrown if it is already an EvaluatorException; otherwise its message is wrapped in
        // one.
        var inner = e.Flatten().InnerException ?? e;
        throw inner as EvaluatorException ?? new EvaluatorException(inner.Message);
      }
    }

    #endregion

    #region Types

    /// <summary>
    /// Names come from the metadata type's FullName.
    /// </summary>
    public string GetTypeName(CorEvaluationContext ctx, ICorDebugType type) => type.GetMetadataType(Session).FullName;
    /// <summary>
    /// The short form is the text after the last dot, so "System.Collections.Generic.List`1" gives
    /// "List`1".
    /// </summary>
    public string GetDisplayTypeName(string typeName, bool showFullyQualifiedTypeName) => showFullyQualifiedTypeName ? typeName : typeName.Split('.').Last();
    public string GetDisplayTypeName(CorEvaluationContext ctx, ICorDebugType type, bool showFullyQualifiedTypeNames) => GetDisplayTypeName(GetTypeName(ctx, type), showFullyQualifiedTypeNames);
    public string GetDisplayTypeName(CorEvaluationContext ctx, string typeName) => GetDisplayTypeName(typeName, false);
    public string GetDisplayTypeName(CorEvaluationContext ctx, ICorDebugType type) => GetDisplayTypeName(ctx, type, false);

    public ICorDebugType[] GetTypeArgs(CorEvaluationContext ctx, ICorDebugType type) => type.TypeParameters(true);

    public ICorDebugType GetBaseType(CorEvaluationContext ctx, ICorDebugType type) => GetBaseType(ctx, type, true);

    public ICorDebugType GetBaseType(CorEvaluationContext ctx, ICorDebugType type, bool includeObjectClass)
    {
      // A failed GetBase or a missing base gives null, which ends the base walks in GetMembers,
      // GetIndexerReference and IsAssignable. When System.Object is excluded, those walks stop
      // before it.
      if (type.GetBase(out var baseType) < 0 || baseType == null) return null;
      return !includeObjectClass && GetTypeName(ctx, baseType) == "System.Object" ? null : baseType;
    }

    public bool IsGenericType(CorEvaluationContext ctx, ICorDebugType type) => type.TypeParameters(true).Length > 0;
    public bool IsNullableType(CorEvaluationContext ctx, ICorDebugType type) => type.GetMetadataType(Session).IsNullable();
    public bool IsFlagsEnumType(CorEvaluationContext ctx, ICorDebugType type) =>
      type.GetMetadataType(Session) is IMetadataClassType classType && classType.Type.HasAttributeOfTypes(typeof(FlagsAttribute));

    public bool NullableHasValue(CorEvaluationContext ctx, ICorDebugType type, ICorValue obj) =>
      (bool) TargetObjectToObject(ctx, SimpleCorValue.Create(GetField(ctx, obj, "hasValue")));

    public ValueReference<CorEvaluationContext, ICorDebugType, ICorValue> NullableGetValue(CorEvaluationContext ctx, ICorDebugType type, ICorValue obj) =>
      GetMember(ctx, null, type, obj, "value");

    public IEnumerable<EnumMember> GetEnumMembers(CorEvaluationContext ctx, ICorDebugType type) =>
      ((IMetadataClassType) type.GetMetadataType(Session)).Type.GetFields().Where(x => x.IsStatic && x.IsLiteral)
      .Select(x => new EnumMember(x.Name, System.Convert.ToInt64(x.GetLiteralValue())));

    public bool IsExternalType(CorEvaluationContext ctx, ICorDebugType type) => false;

    public bool IsPublicType(EvaluationContext ctx, ICorDebugType type) =>
      type.GetMetadataType(Session) is IMetadataClassType classType && classType.Type.IsPublic;

    public ICorDebugType GetType(CorEvaluationContext ctx, string name) => GetType(ctx, name, EmptyTypeArray);

    /// <summary>The runtime type of the name, from the metadata of the modules loaded in the context's app domain.</summary>
    public ICorDebugType GetType(CorEvaluationContext ctx, string name, ICorDebugType[] typeArgs)
    {
      // Searches the modules of the context thread's app domain in order, and the first one whose
      // assembly defines the name wins. The type arguments go to metadata and back, so the result
      // is the runtime parameterized type. Null when no module defines the name.
      foreach (var module in ctx.Session.AppDomainsManager.GetOrCreateAppDomainInfo(ctx.Thread.GetAppDomain()).GetAllModules())
      {
        var typeInfo = module.Metadata?.MetadataAssembly?.GetTypeFromQualifiedName(name, false);
        if (typeInfo == null) continue;
        var classType = new MetadataClassType(typeInfo, typeArgs.Select(x => x.GetMetadataType(Session)).ToArray());
        // ConstructCorType throws when the class is defined in metadata but not yet loaded in the
        // debuggee.
        return classType.ConstructCorType(typeArgs, EmptyTypeArray, ctx);
      }
      return null;
    }

    public ICorValue CreateTypeObject(CorEvaluationContext ctx, ICorDebugType type) =>
      Session.DebuggingHelper.GetTypeObject(ctx, type.GetMetadataType(Session));

    /// <summary>
    /// A name counts as loaded when some module defines it and the runtime type can be built; a
    /// runtime type is always reported as loaded.
    /// </summary>
    public bool IsTypeLoaded(CorEvaluationContext ctx, string typeName) => GetType(ctx, typeName) != null;
    public bool IsTypeLoaded(CorEvaluationContext ctx, ICorDebugType type) => true;
    public ICorDebugType ForceLoadType(CorEvaluationContext ctx, string typeName) => GetType(ctx, typeName);
    public bool ForceLoadType(CorEvaluationContext ctx, ICorDebugType type) => true;

    public void GetNamespaceContents(CorEvaluationContext ctx, string namspace, out string[] childNamespaces, out string[] childTypes)
    {
      // Types are gathered from all modules of all app domains, not only from the current one.
      var types = ctx.Session.AppDomainsManager.GetAllModules().SelectMany(x => x.Metadata?.MetadataAssembly?.GetTypes() ?? new IMetadataTypeInfo[0]).ToList();
      childTypes = types.Where(x => x.NamespaceName == namspace).Select(x => x.FullyQualifiedName).Distinct().ToArray();
      var prefix = string.IsNullOrEmpty(namspace) ? "" : namspace + ".";
      // Lists direct child namespaces only: for "System" and a type in
      // "System.Collections.Generic", the result is "System.Collections". An empty namespace uses
      // no prefix, so every top-level namespace is listed.
      childNamespaces = types.Select(x => x.NamespaceName ?? "").Where(x => x.StartsWith(prefix) && x.Length > prefix.Length)
        .Select(x => prefix + x.Substring(prefix.Length).Split('.')[0]).Distinct().ToArray();
    }

    public IEnumerable<ICorDebugType> GetNestedTypes(CorEvaluationContext ctx, ICorDebugType type) =>
      ((IMetadataClassType) type.GetMetadataType(Session)).Type.GetNestedTypes()
      .Select(x => new MetadataClassType(x, CorMetadataUtil.EmptyMetadataTypes).ConstructCorType(ctx));

    public IEnumerable<ICorDebugType> GetImplementedInterfaces(CorEvaluationContext ctx, ICorDebugType type) =>
      ((IMetadataClassType) type.GetMetadataType(Session)).Type.Interfaces.Select(x => x.ConstructCorType(type.TypeParameters(true), EmptyTypeArray, ctx));

    public ICorDebugType GetParentType(CorEvaluationContext ctx, ICorDebugType type)
    {
      var declaringType = (type.GetMetadataType(Session) as IMetadataClassType)?.Type.DeclaringType;
      // The declaring type is built without type arguments.
      return declaringType == null ? null : new MetadataClassType(declaringType, CorMetadataUtil.EmptyMetadataTypes).ConstructCorType(ctx);
    }

    public TypeDisplayData GetTypeDisplayData(CorEvaluationContext ctx, ICorDebugType type) => new TypeDisplayData(null, null, null, null, false, null);

    private bool IsAssignable(CorEvaluationContext ctx, ICorDebugType from, ICorDebugType to)
    {
      var target = to.GetMetadataType(Session);
      // Walks from the source type through all its base classes and compares metadata full names;
      // interfaces are not considered. For example, a string checked against System.Object matches
      // at the last step.
      for (var type = from; type != null; type = GetBaseType(ctx, type, true))
        if (type.GetMetadataType(Session).FullName == target.FullName) return true;
      return false;
    }

    #endregion

    #region Frames

    public ValueReference<CorEvaluationContext, ICorDebugType, ICorValue> GetLocalVariable(CorEvaluationContext ctx, string name) =>
      GetLocalVariables(ctx).FirstOrDefault(x => x.Name == name);

    public ValueReference<CorEvaluationContext, ICorDebugType, ICorValue> GetParameter(CorEvaluationContext ctx, string name) =>
      GetParameters(ctx).FirstOrDefault(x => x.Name == name);

    /// <summary>The locals in scope at the frame's IP, named by the method's symbols.</summary>
    public IEnumerable<ValueReference<CorEvaluationContext, ICorDebugType, ICorValue>> GetLocalVariables(CorEvaluationContext ctx)
    {
      // Only IL frames have locals; native frames and functions without symbols give no locals.
      var ilFrame = ctx.Frame.QI<ICorDebugILFrame>();
      var method = ilFrame == null ? null : ctx.Function.GetSymbolMethod(ctx.Session);
      if (method == null) yield break;
      // The current IL offset decides which scopes are active.
      var offset = (int) ilFrame.GetIPAndMappingResult().offset;
      foreach (var local in LocalsInScope(method.RootScope, offset))
      {
        // Locals the frame cannot read are skipped rather than failing the whole list.
        if (ilFrame.GetLocalVariable(local.IlIndex, out var value) < 0) continue;
        yield return new VariableReference(this, ctx, SimpleCorValue.Create(value), null, local.Name, ObjectValueFlags.LocalVariable);
      }
    }

    private static IEnumerable<Debugger.Common.ManagedSymbols.IManagedLocalVariable> LocalsInScope(Debugger.Common.ManagedSymbols.IManagedLocalScope scope, int offset)
    {
      // A scope applies when StartOffset <= offset < EndOffset; a scope whose EndOffset is not
      // above its StartOffset has no upper bound. Outside a scope, its whole subtree is skipped.
      // For example, a scope [10,40) with a child [20,30) yields both scopes' locals at offset 25,
      // and only the outer scope's at 35.
      if (offset < scope.StartOffset || offset >= scope.EndOffset && scope.EndOffset > scope.StartOffset) return Enumerable.Empty<Debugger.Common.ManagedSymbols.IManagedLocalVariable>();
      return scope.LocalVariables.Concat(scope.Children.SelectMany(x => LocalsInScope(x, offset)));
    }

    /// <summary>The arguments of the frame's method, named by its metadata; `this` is left out.</summary>
    public IEnumerable<ValueReference<CorEvaluationContext, ICorDebugType, ICorValue>> GetParameters(CorEvaluationContext ctx)
    {
      var ilFrame = ctx.Frame.QI<ICorDebugILFrame>();
      var method = ilFrame == null ? null : ctx.Function.GetMethodInfo(ctx.Session)?.Method;
      if (method == null) yield break;
      // Instance methods keep `this` in argument slot 0, so metadata parameter i sits in slot i+1.
      var first = method.IsStatic ? 0 : 1;
      for (var i = 0; i < method.Parameters.Length; i++)
      {
        // Arguments the frame cannot read are skipped.
        if (ilFrame.GetArgument(i + first, out var value) < 0) continue;
        yield return new VariableReference(this, ctx, SimpleCorValue.Create(value), method.Parameters[i].Type, method.Parameters[i].Name, ObjectValueFlags.Parameter);
      }
    }

    public ValueReference<CorEvaluationContext, ICorDebugType, ICorValue> GetThisReference(CorEvaluationContext ctx) =>
      MetadataObjectAdapter.GetPhysicalThisReference(ctx);

    public ValueReference<CorEvaluationContext, ICorDebugType, ICorValue> GetCurrentException(CorEvaluationContext ctx)
    {
      // A failing call or no current exception gives null; the exception is shown read-only under
      // the name $exception.
      if (ctx.Thread.GetCurrentException(out var exception) < 0 || exception == null) return null;
      return new VariableReference(this, ctx, SimpleCorValue.Create(exception), null, "$exception", ObjectValueFlags.Variable | ObjectValueFlags.ReadOnly);
    }

    public ICorDebugType GetEnclosingType(CorEvaluationContext ctx) => GetEnclosingTypeForILFrame(ctx.Function, ctx.Frame);

    /// <summary>The class of the frame's function, with the frame's own generic arguments of the class.</summary>
    public ICorDebugType GetEnclosingTypeForILFrame([NotNull] ICorDebugFunction function, [NotNull] ICorDebugFrame frame)
    {
      var @class = function.GetClass();
      var typeParameterCount = GetClassTypeParameterCount(function);
      // The IL frame lists the class type arguments first and then the method's; only the class's
      // count is kept. For example, a frame in Dictionary<K,V>.M<T> yields [K,V,T] and keeps
      // [K,V].
      var typeArgs = frame.QIStrong<ICorDebugILFrame>().GetTypeParamEnumWithSkip(0).Take(typeParameterCount).ToArray();
      // A value-type declaring class needs VALUETYPE for the parameterized type; missing metadata
      // falls back to CLASS.
      var elementType = function.GetMethodInfo(Session)?.Method.DeclaringType.ToClassType().IsValueType() == true
        ? CorElementType.ELEMENT_TYPE_VALUETYPE : CorElementType.ELEMENT_TYPE_CLASS;
      @class.QIStrong<ICorDebugClass2>().GetParameterizedType(elementType, (uint) typeArgs.Length, typeArgs, out var type)
        .AssertSucceeded("class2.GetParameterizedType()");
      return type;
    }

    /// <summary>The method's own generic arguments in the frame, after those of its class.</summary>
    public List<ICorDebugType> GetMethodGenericTypes([NotNull] IMetadataMethod method, [NotNull] ICorDebugFrame frame)
    {
      var ilFrame = frame.QI<ICorDebugILFrame>();
      // Non-IL frames and non-generic methods give an empty list.
      if (ilFrame == null || method.GenericArguments.Length == 0) return new List<ICorDebugType>();
      var all = ilFrame.GetTypeParamEnumWithSkip(0);
      // The method's own arguments are the tail of the frame's list: with [K,V,T] and one method
      // argument, [T] is returned.
      return all.Skip(all.Length - method.GenericArguments.Length).ToList();
    }

    /// <summary>The generic arguments of an async method: the last ones of its state machine's type.</summary>
    public List<ICorDebugType> GetAsyncMethodGenericTypesFromStateMachine([NotNull] IMetadataMethod method, [CanBeNull] ICorDebugValue stateMachine)
    {
      if (stateMachine == null || method.GenericArguments.Length == 0) return new List<ICorDebugType>();
      var all = stateMachine.GetExactType().TypeParameters(true);
      // Applies the same tail rule to the state machine's exact type. Math.Max keeps the skip
      // count non-negative, so a type with fewer arguments than the method returns all of them.
      return all.Skip(Math.Max(0, all.Length - method.GenericArguments.Length)).ToList();
    }

    private int GetClassTypeParameterCount(ICorDebugFunction function) =>
      function.GetMethodInfo(Session)?.Method.DeclaringType.GenericParameters.Length ?? 0;

    public bool IsInManagedFrame(CorEvaluationContext context) => context.Frame.QI<ICorDebugILFrame>() != null;

    #endregion

    #region Members

    public IEnumerable<ValueReference<CorEvaluationContext, ICorDebugType, ICorValue>> GetMembers(CorEvaluationContext ctx,
      IDebuggerHierarchicalObject objectSource, ICorDebugType type, ICorValue co)
    {
      // Walks the type and its bases up to, but not including, System.Object; a level that is not
      // a metadata class type ends the walk. Fields hidden by a derived class are listed again at
      // each level.
      for (var current = type; current != null; current = GetBaseType(ctx, current, false))
      {
        if (!(current.GetMetadataType(Session) is IMetadataClassType classType)) yield break;
        foreach (var field in classType.Type.GetFields())
        {
          // Without an object only static fields can be read, so a null co lists static fields
          // only.
          if (!field.IsStatic && co == null) continue;
          yield return ReferenceFactory.CreateFieldReference(ctx, field, co, current, ObjectValueFlags.Field, null, objectSource);
        }
      }
    }

    public IEnumerable<ValueReference<CorEvaluationContext, ICorDebugType, ICorValue>> GetMembersSorted(CorEvaluationContext ctx,
      IDebuggerHierarchicalObject objectSource, ICorDebugType type, ICorValue co) =>
      GetMembers(ctx, objectSource, type, co).OrderBy(x => x.Name);

    public IEnumerable<ValueReference<CorEvaluationContext, ICorDebugType, ICorValue>> GetMembersSorted(CorEvaluationContext ctx,
      IDebuggerHierarchicalObject objectSource, ICorDebugType type, ICorValue co, BindingFlags bindingFlags) =>
      GetMembersSorted(ctx, objectSource, type, co).Where(x => (bindingFlags & BindingFlags.Static) != 0 || co != null);

    public ValueReference<CorEvaluationContext, ICorDebugType, ICorValue> GetMember(CorEvaluationContext ctx, IDebuggerHierarchicalObject objectSource, ICorValue co, string name) =>
      GetMember(ctx, objectSource, GetValueType(ctx, co), co, name);

    public ValueReference<CorEvaluationContext, ICorDebugType, ICorValue> GetMember(CorEvaluationContext ctx, IDebuggerHierarchicalObject objectSource,
      ICorDebugType type, ICorValue co, string name) =>
      GetMembers(ctx, objectSource, type, co).FirstOrDefault(x => x.Name == name);

    public bool HasMembers(CorEvaluationContext ctx, ICorDebugType type, ICorValue co, BindingFlags bindingFlags) =>
      GetMembers(ctx, null, type, co).Any();

    public bool HasMember(CorEvaluationContext ctx, ICorDebugType type, string memberName, BindingFlags bindingFlags) =>
      GetMembers(ctx, null, type, null).Any(x => x.Name == memberName);

    public ValueReference<CorEvaluationContext, ICorDebugType, ICorValue> GetIndexerReference(CorEvaluationContext ctx, ICorValue target, ICorValue[] indices) =>
      GetIndexerReference(ctx, target, GetValueType(ctx, target), indices);

    public ValueReference<CorEvaluationContext, ICorDebugType, ICorValue> GetIndexerReference(CorEvaluationContext ctx, ICorValue target, ICorDebugType type, ICorValue[] indices)
    {
      for (var current = type; current != null; current = GetBaseType(ctx, current, false))
      {
        if (!(current.GetMetadataType(Session) is IMetadataClassType classType)) break;
        // Uses the first property, on the type or a base, whose getter takes as many parameters as
        // there are indices; property names and parameter types are not compared.
        var indexer = classType.Type.GetProperties().FirstOrDefault(x => x.Getter != null && x.Getter.Parameters.Length == indices.Length);
        if (indexer != null) return new PropertyReference(this, ctx, indexer, target, current, indices);
      }
      return null;
    }

    public ObjectValue CreateObjectValue(CorEvaluationContext ctx, IObjectValueSource<CorEvaluationContext> source, ObjectPath path, ICorValue obj, ObjectValueFlags flags)
    {
      // Null values get the type name "null". Arrays are described by their dimensions, primitives
      // and strings become primitive values, and everything else becomes an object value with the
      // presenter's text.
      var type = new TypePresentation(IsNull(ctx, obj) ? "null" : GetValueTypeName(ctx, obj));
      if (IsNull(ctx, obj)) return ObjectValue.CreateNullObject(source, path.LastName, type, flags);
      var presentation = ValuePresenter.TargetValueToPresentation(ctx, obj);
      if (IsArray(ctx, obj)) return ObjectValue.CreateArray(source, path, type, GetArrayDimensions(ctx, obj), flags, null);
      return IsPrimitive(ctx, obj) ? ObjectValue.CreatePrimitive(source, path, type, presentation, flags) : ObjectValue.CreateObject(source, path, type, presentation, flags, null);
    }

    public ObjectValue[] GetObjectValueChildren(CorEvaluationContext ctx, IDebuggerValueOwner<ICorValue> objectSource, ICorValue obj, int firstItemIndex, int count) =>
      GetObjectValueChildren(ctx, objectSource, GetValueType(ctx, obj), obj, firstItemIndex, count, true);

    public ObjectValue[] GetObjectValueChildren(CorEvaluationContext ctx, IDebuggerValueOwner<ICorValue> objectSource, ICorDebugType type, ICorValue obj,
      int firstItemIndex, int count, bool dereferenceProxy)
    {
      // A negative first index is treated as 0, and a negative count takes all remaining members.
      var members = GetMembersSorted(ctx, objectSource, type, obj).Skip(Math.Max(0, firstItemIndex));
      if (count >= 0) members = members.Take(count);
      return members.Select(x => x.CreateObjectValue(ctx.Options)).ToArray();
    }

    public ObjectValue[] GetExpressionValuesAsync(CorEvaluationContext ctx, string[] expressions) =>
      expressions.Select(x => GetExpressionValue(ctx, x)).ToArray();

    public ObjectValue CreateObjectValueAsync(string name, ObjectValueFlags flags, Func<ObjectValue> evaluator) => evaluator();

    public ObjectValue GetExpressionValue(CorEvaluationContext ctx, string exp) =>
      ctx.StackFrame.GetExpressionValue(exp, ctx.Options);

    public string[] GetImportedExtensionMethodNamespaces(CorEvaluationContext ctx) =>
      ctx.Session.MetadataStorage.GetExtensionMethodNamespacesForAppDomain(ctx.Thread.GetAppDomain()).ToArray();

    public IEnumerable<MetadataReferenceForRoslyn> GetMetadataReferencesForRoslyn(CorEvaluationContext ctx) =>
      ctx.Session.AppDomainsManager.GetOrCreateAppDomainInfo(ctx.Thread.GetAppDomain()).GetAllAssemblies()
        .Select(x => x.MetadataReferenceForRoslyn).Where(x => x != null);

    private ICorDebugValue GetField(CorEvaluationContext ctx, ICorValue obj, string name)
    {
      // Reads an instance field by name from the value's exact type only; base fields are not
      // searched. First throws InvalidOperationException if no field has that name.
      var objectValue = obj.Value.GetRealObject<ICorDebugObjectValue>(ctx, true);
      var classType = (IMetadataClassType) GetValueType(ctx, obj).GetMetadataType(Session);
      var field = classType.Type.GetFields().First(x => x.Name == name);
      // The field token is read against the object's own class.
      objectValue.GetClass(out var @class).AssertSucceeded("value.GetClass()");
      objectValue.GetFieldValue(@class, field.Token.Value, out var value).AssertSucceeded("value.GetFieldValue()");
      return value;
    }

    #endregion

    /// <summary>An array value seen through its dimensions and elements.</summary>
    private sealed class ArrayAdaptor : ICollectionAdaptor<ICorDebugType, ICorValue>
    {
      private readonly CorEvaluationContext myContext;
      private readonly ICorDebugArrayValue myArray;

      public ArrayAdaptor(CorEvaluationContext context, ICorValue array)
      {
        myContext = context;
        CollectionObject = array;
        // The resolved array interface is stored once, while CollectionObject keeps the caller's
        // wrapper.
        myArray = array.Value.GetRealObject<ICorDebugArrayValue>(context, true);
      }

      public ICorValue CollectionObject { get; }

      /// <summary>
      /// The element type is the first type parameter of the array's exact type.
      /// </summary>
      public ICorDebugType ElementType => myArray.GetExactType().TypeParameters().First();

      /// <summary>
      /// Every lower bound is reported as 0, one per dimension.
      /// </summary>
      public int[] GetLowerBounds() => new int[GetDimensions().Length];

      public int[] GetDimensions()
      {
        // The rank is read first because GetDimensions needs a buffer with exactly that many
        // entries.
        myArray.GetRank(out var rank).AssertSucceeded("array.GetRank()");
        var dimensions = new uint[rank];
        myArray.GetDimensions(rank, dimensions).AssertSucceeded("array.GetDimensions()");
        return dimensions.Select(x => (int) x).ToArray();
      }

      public ICorValue GetElement(int[] indices) => SimpleCorValue.Create(myArray.GetElement(indices));

      public ICorValue GetElement(int index)
      {
        // The position is the element's index as if the array were flattened to a single dimension
        // in row-major order.
        myArray.GetElementAtPosition((uint) index, out var element).AssertSucceeded("array.GetElementAtPosition()");
        return SimpleCorValue.Create(element);
      }

      public ICorValue[] GetElements(int[] indices, int count)
      {
        var result = new ICorValue[count];
        // The caller's index array is cloned so that it is left unchanged.
        var current = (int[]) indices.Clone();
        for (var i = 0; i < count; i++)
        {
          result[i] = GetElement(current);
          // Only the last index advances, so a run stays within one row and count must not pass
          // its end. For example, starting at [2,0] with count 3 reads [2,0], [2,1] and [2,2].
          current[current.Length - 1]++;
        }
        return result;
      }

      /// <summary>
      /// Writing copies the new value's contents into the element.
      /// </summary>
      public void SetElement(int[] indices, ICorValue val) => val.Value.CopyTo(myArray.GetElement(indices), true);

      public void SetElement(int index, ICorValue val)
      {
        myArray.GetElementAtPosition((uint) index, out var element).AssertSucceeded("array.GetElementAtPosition()");
        val.Value.CopyTo(element, true);
      }
    }
  }
}
