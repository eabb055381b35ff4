/*
 * Translates between the evaluator's generic view of values and the wire client's mirrors. It
 * builds ObjectValues for the front end, names types, answers type and member queries, lists frame
 * locals, and converts values. Most paths only read the debuggee through mirrors. Those that run
 * code in it (ToString, constructors, static constructors, indexers, array creation, assembly
 * loading) go through Invocator or InvokeSync, which raises busy state around the call. Several
 * features need a minimum protocol version and fall back to defaults on older runtimes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using JetBrains.Annotations;
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend;
using Mono.Debugging.Client;
using Mono.Debugging.Client.AppDomainsInfo;
using Mono.Debugging.Client.Events;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.EvaluatorExceptions;
using Mono.Debugging.Evaluation.NewGen.VirtualExecution;
using Mono.Debugging.Evaluation.Presentation;
using Mono.Debugging.Evaluation.RuntimeInvocation;
using Mono.Debugging.Utils;
using Mono.Debugging.Soft.Utils;

namespace Mono.Debugging.Soft
{
  /// <summary>
  /// The values of the soft debugger's debuggee as the evaluator and the front end see them: type queries, members,
  /// locals and parameters of a frame, presentation, conversions and calls, over the wire client's mirrors.
  /// </summary>
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftDebuggerAdaptor : IObjectValueAdaptor<SoftEvaluationContext, TypeMirror, Value>
  {
    /// <summary>
    /// Every member kind and visibility; the default filter for listing and looking up members.
    /// </summary>
    private const BindingFlags AllMembers = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

    public SoftDebuggerAdaptor([NotNull] ILogger logger, [NotNull] SoftDebuggerSession session)
    {
      Logger = logger;
      SoftSession = session;
    }

    [NotNull] public SoftDebuggerSession SoftSession { get; }
    public ILogger Logger { get; }

    [Injected] public IMetadataObjectAdapter<SoftEvaluationContext, TypeMirror, Value> MetadataObjectAdapter { get; set; }
    [Injected] public IRuntimeInvocator<SoftEvaluationContext, TypeMirror, Value> Invocator { get; set; }
    [Injected] public IDebuggerMethodResolver<SoftEvaluationContext, TypeMirror> MethodResolver { get; set; }
    [Injected] public IValuePresenter<SoftEvaluationContext, TypeMirror, Value> ValuePresenter { get; set; }
    [Injected] public IExpressionEvaluators<SoftEvaluationContext, TypeMirror, Value> Evaluators { get; set; }
    [Injected] public ISpecialSymbolHelper<SoftEvaluationContext, TypeMirror, FieldInfoMirror, LocalVariable> SpecialSymbolHelper { get; set; }

    public IDebuggerSessionInternal<SoftEvaluationContext, TypeMirror, Value> Session => SoftSession;
    public PrioritizedMembersManager PrioritizedMembersManager => SoftSession.PrioritizedMembersManager;
    public TypeMirror[] EmptyTypeArray { get; } = new TypeMirror[0];
    public Value[] EmptyValueArray { get; } = new Value[0];

    public event EventHandler<BusyStateEventArgs> BusyStateChanged;

    #region Values as the front end shows them

    public ObjectValue CreateObjectValue(SoftEvaluationContext ctx, IObjectValueSource<SoftEvaluationContext> source, ObjectPath path, Value obj, ObjectValueFlags flags)
    {
      if (obj == null || obj.IsNull())
      {
        // A null keeps the declared type of the reference it came from, when the source is a
        // ValueReference, so the front end can still show a type.
        var nullType = (source as ValueReference<SoftEvaluationContext, TypeMirror, Value>)?.Type;
        return ObjectValue.CreateNullObject(source, path.LastName, nullType == null ? null : GetTypePresentation(ctx, nullType), flags);
      }

      var type = GetValueType(ctx, obj);
      var typePresentation = GetTypePresentation(ctx, type);
      ObjectValue result;
      // Primitives, strings, enums and pointers carry a raw .NET value beside their text; arrays
      // carry their dimensions; everything else shows only its presentation.
      switch (obj)
      {
        case ArrayMirror array:
          result = ObjectValue.CreateArray(source, path, typePresentation, GetArrayDimensions(ctx, array), flags, null);
          break;
        case PrimitiveValue _:
        case StringMirror _:
        case EnumMirror _:
        case PointerValue _:
          result = ObjectValue.CreatePrimitive(source, path, typePresentation, ValuePresenter.TargetValueToPresentation(ctx, obj), flags,
            TargetObjectToObject(ctx, obj));
          break;
        default:
          result = ObjectValue.CreateObject(source, path, typePresentation, ValuePresenter.TargetValueToPresentation(ctx, obj), flags, null);
          break;
      }
      // SourceId is the object id, or 0 for values that are not objects.
      result.SourceId = GetValueId(obj);
      return result;
    }

    /// <summary>
    /// A type with no full name falls back to its short name.
    /// </summary>
    private TypePresentation GetTypePresentation(SoftEvaluationContext ctx, TypeMirror type) =>
      new TypePresentation(type.FullName ?? type.Name, GetDisplayTypeName(ctx, type));

    public ObjectValue CreateObjectValueAsync(string name, ObjectValueFlags flags, Func<ObjectValue> evaluator)
    {
      // The evaluator runs at once on the calling thread; an EvaluatorException becomes an error
      // value, and other exceptions propagate.
      try
      {
        return evaluator();
      }
      catch (EvaluatorException e)
      {
        return ObjectValue.CreateError(null, new ObjectPath(name), null, e.Message, flags);
      }
    }

    public ObjectValue GetExpressionValue(SoftEvaluationContext ctx, string exp)
    {
      try
      {
        var reference = Evaluators.GetEvaluator(ctx).Evaluate(ctx, exp);
        // A null reference means nothing could be resolved; a void literal means the expression
        // ran and has no value to show.
        if (reference == null)
          return ObjectValue.CreateUnknown(exp);
        if (reference is LiteralValueReference<SoftEvaluationContext, TypeMirror, Value> literal && literal.IsVoid)
          return ObjectValue.CreateNotSupported(reference, new ObjectPath(exp), null, "Expression has been evaluated and has no value", ObjectValueFlags.None);
        var value = reference.CreateObjectValue(ctx.Options);
        // The value takes the expression text as its name.
        value.Name = exp;
        return value;
      }
      catch (Exception e) when (e is EvaluatorException || e is InterpreterException || e is NotSupportedException)
      {
        // Only evaluator, interpreter and not-supported failures become error values; any other
        // exception reaches the caller.
        Logger.Trace($"Evaluation of '{exp}' failed: {e.Message}");
        return ObjectValue.CreateError(null, new ObjectPath(exp), null, e.Message, ObjectValueFlags.None);
      }
    }

    public ObjectValue[] GetExpressionValuesAsync(SoftEvaluationContext ctx, string[] expressions) =>
      expressions.Select(x => GetExpressionValue(ctx, x)).ToArray();

    public ObjectValue[] GetObjectValueChildren(SoftEvaluationContext ctx, IDebuggerValueOwner<Value> objectSource, Value obj, int firstItemIndex, int count) =>
      GetObjectValueChildren(ctx, objectSource, obj == null ? null : GetValueType(ctx, obj), obj, firstItemIndex, count, true);

    public ObjectValue[] GetObjectValueChildren(SoftEvaluationContext ctx, IDebuggerValueOwner<Value> objectSource, TypeMirror type, Value obj,
      int firstItemIndex, int count, bool dereferenceProxy)
    {
      if (obj == null || obj.IsNull())
        return new ObjectValue[0];
      var parent = objectSource as IDebuggerHierarchicalObject;
      IEnumerable<ValueReference<SoftEvaluationContext, TypeMirror, Value>> children;
      if (obj is ArrayMirror array)
      {
        var length = array.Length;
        var first = Math.Max(0, firstItemIndex);
        // A negative count means all items. For example, length 10, firstItemIndex 8 and count 5
        // give last = min(10, 13) = 10, so elements 8 and 9; a first index past the end gives
        // none.
        var last = count < 0 ? length : Math.Min(length, first + count);
        children = Enumerable.Range(first, Math.Max(0, last - first)).Select(i => new ArrayElementReference(this, ctx, array, i) {ParentSource = parent});
      }
      else
      {
        // Members are sorted before paging, so the same first index and count give the same slice
        // every time.
        children = GetMembersSorted(ctx, parent, type, obj);
        if (firstItemIndex > 0)
          children = children.Skip(firstItemIndex);
        if (count >= 0)
          children = children.Take(count);
      }
      return children.Select(x => x.CreateObjectValue(ctx.Options)).ToArray();
    }

    public IRawValue<Value> ToRawValue(SoftEvaluationContext ctx, IDebuggerHierarchicalObject source, Value obj) => SoftRawValue.Create(obj);

    public object TargetObjectToObject(SoftEvaluationContext ctx, Value obj)
    {
      // Enums, arrays and other objects give presentations instead of raw values, so no case hands
      // a mirror to the front end.
      switch (obj)
      {
        case null:
          return null;
        case PrimitiveValue primitive:
          return primitive.Value;
        case StringMirror str:
          return str.Value;
        case EnumMirror enumMirror:
          return new SimpleValuePresentation(GetEnumPresentation(enumMirror), StringPresentationKind.Normal);
        case PointerValue pointer:
          // A pointer gives its address as an IntPtr, not the value it points at.
          return new IntPtr(pointer.Address);
        case ArrayMirror array:
          // For example, an int array with dimensions 3 and 4 shows as "{int[3, 4]}".
          return new SimpleValuePresentation("{" + GetDisplayTypeName(ctx, array.Type.GetElementType()) + "[" + string.Join(", ", GetArrayDimensions(ctx, array)) + "]}",
            StringPresentationKind.Raw);
        default:
          return new SimpleValuePresentation(GetObjectPresentation(ctx, obj), StringPresentationKind.Raw);
      }
    }

    private static string GetEnumPresentation(EnumMirror enumMirror)
    {
      var name = enumMirror.StringValue;
      // An empty name falls back to the numeric value in invariant culture, such as "12".
      return string.IsNullOrEmpty(name) ? System.Convert.ToString(enumMirror.Value, CultureInfo.InvariantCulture) : name;
    }

    /// <summary>"{Type}", or the object's own ToString in braces where its type has one and the options allow calls.</summary>
    private string GetObjectPresentation(SoftEvaluationContext ctx, Value obj)
    {
      var type = GetValueType(ctx, obj);
      // A debuggee ToString runs only when both options allow calls and a type below System.Object
      // declares one; only an EvaluatorException is caught, falling back to the type name in
      // braces.
      if (ctx.Options.AllowToStringCalls && ctx.Options.AllowTargetInvoke && HasOwnToString(type))
      {
        try
        {
          return "{" + CallToString(ctx, obj) + "}";
        }
        catch (EvaluatorException e)
        {
          Logger.Trace($"ToString of {type.FullName} failed: {e.Message}");
        }
      }
      return "{" + type.FullName + "}";
    }

    private static bool HasOwnToString(TypeMirror type)
    {
      // Stopping at System.Object and System.ValueType leaves their default ToString out, so only
      // an override declared below them counts; an overload with parameters does not.
      for (var current = type; current != null && current.FullName != "System.Object" && current.FullName != "System.ValueType"; current = current.BaseType)
      {
        if (current.GetMethodsByNameFlags("ToString", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, false)
            .Any(x => x.GetParameters().Length == 0))
          return true;
      }
      return false;
    }

    public string CallToString(SoftEvaluationContext ctx, Value obj)
    {
      // Strings, primitives and enums are formatted locally without running debuggee code; null
      // gives null.
      switch (obj)
      {
        case null:
          return null;
        case StringMirror str:
          return str.Value;
        case PrimitiveValue primitive:
          return primitive.Value == null ? null : System.Convert.ToString(primitive.Value, CultureInfo.InvariantCulture);
        case EnumMirror enumMirror:
          return GetEnumPresentation(enumMirror);
      }
      // Any other value runs its ToString in the debuggee; a result that is not a string gives
      // null.
      var result = Invocator.InvokeInstanceMethod(ctx, obj, "ToString").Result;
      return (result as StringMirror)?.Value;
    }

    public TypeDisplayData GetTypeDisplayData(SoftEvaluationContext ctx, TypeMirror type)
    {
      // Custom attributes need protocol 2.21; older runtimes get default display data.
      if (!type.VirtualMachine.Version.AtLeast(2, 21))
        return TypeDisplayData.Default;
      string proxyType = null, valueDisplay = null, typeDisplay = null, nameDisplay = null;
      var isCompilerGenerated = false;
      foreach (var attribute in type.GetCustomAttributes(true))
      {
        switch (attribute.Constructor.DeclaringType.FullName)
        {
          case "System.Diagnostics.DebuggerTypeProxyAttribute":
            // The proxy may be given as a type name string or as a type; either way its full name
            // is kept.
            proxyType = attribute.ConstructorArguments.FirstOrDefault().Value as string ?? (attribute.ConstructorArguments.FirstOrDefault().Value as TypeMirror)?.FullName;
            break;
          case "System.Diagnostics.DebuggerDisplayAttribute":
            valueDisplay = attribute.ConstructorArguments.FirstOrDefault().Value as string;
            foreach (var named in attribute.NamedArguments)
            {
              // Only the Type and Name named arguments are read; all others are ignored.
              if (named.Property?.Name == "Type") typeDisplay = named.TypedValue.Value as string;
              if (named.Property?.Name == "Name") nameDisplay = named.TypedValue.Value as string;
            }
            break;
          case "System.Runtime.CompilerServices.CompilerGeneratedAttribute":
            isCompilerGenerated = true;
            break;
        }
      }
      // Default data is returned unless a proxy, a display string or CompilerGenerated was found.
      return proxyType == null && valueDisplay == null && !isCompilerGenerated
        ? TypeDisplayData.Default
        : new TypeDisplayData(proxyType, valueDisplay, typeDisplay, nameDisplay, isCompilerGenerated, null);
    }

    #endregion

    #region Type names

    public string GetDisplayTypeName(string typeName, bool showFullyQualifiedTypeName)
    {
      if (showFullyQualifiedTypeName)
        return typeName;
      // Only the part before the first '[' is searched for the last dot, so dots inside generic
      // arguments stay: "System.Collections.Generic.List`1[[System.Int32, mscorlib]]" becomes
      // "List`1[[System.Int32, mscorlib]]".
      var genericStart = typeName.IndexOf('[');
      var plain = genericStart < 0 ? typeName : typeName.Substring(0, genericStart);
      var dot = plain.LastIndexOf('.');
      return dot < 0 ? typeName : typeName.Substring(dot + 1);
    }

    public string GetDisplayTypeName(SoftEvaluationContext ctx, TypeMirror type, bool showFullyQualifiedTypeNames)
    {
      // The rank gives the commas: a two-dimensional int array shows as "int[,]", a
      // one-dimensional one as "int[]".
      if (type.IsArray)
        return GetDisplayTypeName(ctx, type.GetElementType(), showFullyQualifiedTypeNames) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
      if (type.IsPointer)
        return GetDisplayTypeName(ctx, type.GetElementType(), showFullyQualifiedTypeNames) + "*";
      var name = showFullyQualifiedTypeNames ? type.GetTypeDefinitionFqn() : type.Name;
      // Keywords are looked up by full name even when fully qualified names are asked for, so
      // System.Int32 always shows as "int".
      if (!type.IsGenericType)
        return CSharpKeyword(type.FullName) ?? name;
      // The arity suffix is dropped and the arguments are named recursively, so Dictionary`2 over
      // string and int shows as "Dictionary<string, int>".
      var tick = name.IndexOf('`');
      if (tick >= 0)
        name = name.Substring(0, tick);
      return name + "<" + string.Join(", ", type.GetGenericArguments().Select(x => GetDisplayTypeName(ctx, x, showFullyQualifiedTypeNames))) + ">";
    }

    public string GetDisplayTypeName(SoftEvaluationContext ctx, string typeName) => GetDisplayTypeName(typeName, false);
    public string GetDisplayTypeName(SoftEvaluationContext ctx, TypeMirror type) => GetDisplayTypeName(ctx, type, false);

    [CanBeNull]
    private static string CSharpKeyword(string fullName)
    {
      switch (fullName)
      {
        case "System.Boolean": return "bool";
        case "System.Byte": return "byte";
        case "System.SByte": return "sbyte";
        case "System.Char": return "char";
        case "System.Int16": return "short";
        case "System.UInt16": return "ushort";
        case "System.Int32": return "int";
        case "System.UInt32": return "uint";
        case "System.Int64": return "long";
        case "System.UInt64": return "ulong";
        case "System.Single": return "float";
        case "System.Double": return "double";
        case "System.Decimal": return "decimal";
        case "System.String": return "string";
        case "System.Object": return "object";
        default: return null;
      }
    }

    public string GetTypeName(SoftEvaluationContext ctx, TypeMirror type) => type.FullName;
    /// <summary>
    /// A null value has no type and is named "null".
    /// </summary>
    public string GetValueTypeName(SoftEvaluationContext ctx, Value val) => GetValueType(ctx, val)?.FullName ?? "null";

    #endregion

    #region Type queries

    public bool IsNull(SoftEvaluationContext ctx, Value val) => val == null || val.IsNull();
    /// <summary>
    /// Strings and pointers count as primitive here; enums do not.
    /// </summary>
    public bool IsPrimitive(SoftEvaluationContext ctx, Value val) => val is PrimitiveValue || val is StringMirror || val is PointerValue;
    public bool IsPointer(SoftEvaluationContext ctx, Value val) => val is PointerValue;
    public bool IsString(SoftEvaluationContext ctx, Value val) => val is StringMirror;
    public bool IsArray(SoftEvaluationContext ctx, Value val) => val is ArrayMirror;
    public bool IsEnum(SoftEvaluationContext ctx, Value val) => val is EnumMirror;
    public bool IsValueType(TypeMirror type) => type.IsValueType;
    /// <summary>
    /// A PrimitiveValue with a null Value, as made by CreateNullValue, is not a value type.
    /// </summary>
    public bool IsValueType(SoftEvaluationContext context, Value value) => value is StructMirror || value is PrimitiveValue primitive && primitive.Value != null;
    public bool IsClass(SoftEvaluationContext ctx, TypeMirror type) => type.IsClass;
    public bool IsClassInstance(SoftEvaluationContext ctx, Value val) => val is ObjectMirror || val is StructMirror;
    public bool IsExternalType(SoftEvaluationContext ctx, TypeMirror type) => !SoftSession.IsUserAssembly(type.Assembly);
    public bool IsGenericType(SoftEvaluationContext ctx, TypeMirror type) => type.IsGenericType;
    /// <summary>
    /// Compares the open definition, so a Nullable of any argument type matches.
    /// </summary>
    public bool IsNullableType(SoftEvaluationContext ctx, TypeMirror type) => type.GetTypeDefinitionFqn() == "System.Nullable`1";
    public bool IsPublicType(EvaluationContext ctx, TypeMirror type) => type.IsPublic || type.IsNestedPublic;

    /// <summary>
    /// Flags detection needs custom attributes, so on protocols before 2.21 no enum counts as a
    /// flags enum.
    /// </summary>
    public bool IsFlagsEnumType(SoftEvaluationContext ctx, TypeMirror type) =>
      type.IsEnum && type.VirtualMachine.Version.AtLeast(2, 21) && type.GetCustomAttributes(false).Any(x => x.Constructor.DeclaringType.FullName == "System.FlagsAttribute");

    /// <summary>
    /// Each literal static field is read from its declaring type; an enum mirror or primitive gives
    /// the number, anything else gives 0, and every number is widened to long.
    /// </summary>
    public IEnumerable<EnumMember> GetEnumMembers(SoftEvaluationContext ctx, TypeMirror type) =>
      type.GetFields().Where(x => x.IsStatic && x.IsLiteral)
        .Select(x => new EnumMember(x.Name, System.Convert.ToInt64(((x.DeclaringType.GetValue(x) as EnumMirror)?.Value ?? (x.DeclaringType.GetValue(x) as PrimitiveValue)?.Value) ?? 0L,
          CultureInfo.InvariantCulture)));

    /// <summary>
    /// Reads the struct's hasValue field; anything other than a struct with a true bool there
    /// counts as having no value.
    /// </summary>
    public bool NullableHasValue(SoftEvaluationContext ctx, TypeMirror type, Value obj) =>
      obj is StructMirror nullable && nullable["hasValue"] is PrimitiveValue hasValue && hasValue.Value is bool value && value;

    /// <summary>
    /// Reads the value field whether or not hasValue is set; obj must be a StructMirror or the cast
    /// throws.
    /// </summary>
    public ValueReference<SoftEvaluationContext, TypeMirror, Value> NullableGetValue(SoftEvaluationContext ctx, TypeMirror type, Value obj) =>
      LiteralValueReference.CreateTargetObjectLiteral(this, ctx, "Value", ((StructMirror) obj)["value"]);

    /// <summary>The value's runtime type; null for null (it has no type in the wire client).</summary>
    public TypeMirror GetValueType(SoftEvaluationContext ctx, Value val) => val == null || val.IsNull() ? null : val.Type;
    public TypeMirror[] GetTypeArgs(SoftEvaluationContext ctx, TypeMirror type) => type.IsGenericType ? type.GetGenericArguments() : EmptyTypeArray;
    public TypeMirror GetBaseType(SoftEvaluationContext ctx, TypeMirror type) => type.BaseType;

    public TypeMirror GetBaseType(SoftEvaluationContext ctx, TypeMirror type, bool includeObjectClass)
    {
      var baseType = type.BaseType;
      // System.Object is hidden as a base unless includeObjectClass is set; any other base comes
      // through unchanged.
      return !includeObjectClass && baseType?.FullName == "System.Object" ? null : baseType;
    }

    public TypeMirror GetEnclosingType(SoftEvaluationContext ctx) => ctx.Frame.Method.DeclaringType;
    public IEnumerable<TypeMirror> GetNestedTypes(SoftEvaluationContext ctx, TypeMirror type) => type.GetNestedTypes();
    public IEnumerable<TypeMirror> GetImplementedInterfaces(SoftEvaluationContext ctx, TypeMirror type) => type.GetInterfaces();

    /// <summary>The wire client does not tell the type that declares a nested type.</summary>
    public TypeMirror GetParentType(SoftEvaluationContext ctx, TypeMirror type) => null;

    public TypeMirror GetType(SoftEvaluationContext ctx, string name) =>
      TypeMirrorUtil.FindType(SoftSession.VirtualMachine, name, ctx.Domain);

    public TypeMirror GetType(SoftEvaluationContext ctx, string name, TypeMirror[] typeArgs)
    {
      if (typeArgs == null || typeArgs.Length == 0)
        return GetType(ctx, name);
      // Closes a generic name with assembly-qualified arguments: List`1 with System.Int32 from
      // mscorlib looks up "System.Collections.Generic.List`1[[System.Int32, mscorlib]]", and
      // several arguments are joined by commas.
      var arguments = typeArgs.Select(x => "[" + x.FullName + ", " + x.Assembly.GetName().Name + "]");
      return GetType(ctx, name + "[" + string.Join(",", arguments) + "]");
    }

    public bool IsTypeLoaded(SoftEvaluationContext ctx, string typeName) => GetType(ctx, typeName) != null;
    public bool IsTypeLoaded(SoftEvaluationContext ctx, TypeMirror type) => type.IsInitialized;
    /// <summary>
    /// By name, loading is only a lookup; nothing runs in the debuggee.
    /// </summary>
    public TypeMirror ForceLoadType(SoftEvaluationContext ctx, string typeName) => GetType(ctx, typeName);

    /// <summary>Runs the type's static constructor where the runtime has not yet; true when the type is initialized.</summary>
    public bool ForceLoadType(SoftEvaluationContext ctx, TypeMirror type)
    {
      // Before protocol 2.23 the type is taken as initialized without asking; otherwise an
      // initialized type needs no call.
      if (!type.VirtualMachine.Version.AtLeast(2, 23) || type.IsInitialized)
        return true;
      if (!ctx.Options.AllowTargetInvoke)
        return false;
      // When no static constructor is declared, nothing is called and the result is whatever
      // IsInitialized reports.
      var cctor = type.GetMethodsByNameFlags(".cctor", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, false).FirstOrDefault();
      if (cctor != null)
        InvokeSync(new SoftMethodCall(Logger, ctx, cctor, type, EmptyValueArray, false), ctx.Options.EvaluationTimeout);
      return type.IsInitialized;
    }

    /// <summary>
    /// Only objects have ids; primitives and structs give 0.
    /// </summary>
    public long GetValueId(Value value) => value is ObjectMirror obj ? obj.Id : 0;
    /// <summary>
    /// A frame with no method, or one at a native transition, is not managed.
    /// </summary>
    public bool IsInManagedFrame(SoftEvaluationContext context) => context.Frame.Method != null && !context.Frame.IsNativeTransition;

    #endregion

    #region Frame values

    public IEnumerable<ValueReference<SoftEvaluationContext, TypeMirror, Value>> GetLocalVariables(SoftEvaluationContext ctx)
    {
      // Hoisted locals, read through the hoisted this, come first, so GetLocalVariable finds one
      // of them before a visible local of the same name.
      var hoistedThis = MetadataObjectAdapter?.GetHoistedThisReference(ctx);
      var result = new List<ValueReference<SoftEvaluationContext, TypeMirror, Value>>();
      if (hoistedThis != null)
        result.AddRange(MetadataObjectAdapter.GetHoistedLocalVariables(ctx, hoistedThis));
      foreach (var local in ctx.Frame.GetVisibleVariables())
      {
        // Unnamed locals are always skipped; generated temporaries and closure reference locals
        // are skipped only when a SpecialSymbolHelper is present.
        if (string.IsNullOrEmpty(local.Name) || SpecialSymbolHelper != null && (SpecialSymbolHelper.IsGeneratedTemporaryLocal(local) || SpecialSymbolHelper.IsClosureReferenceLocal(local)))
          continue;
        result.Add(new VariableValueReference(this, ctx, local));
      }
      return result;
    }

    public IEnumerable<ValueReference<SoftEvaluationContext, TypeMirror, Value>> GetParameters(SoftEvaluationContext ctx) =>
      ctx.Frame.Method.GetParameters().Select(x => new VariableValueReference(this, ctx, x));

    public ValueReference<SoftEvaluationContext, TypeMirror, Value> GetLocalVariable(SoftEvaluationContext ctx, string name) =>
      GetLocalVariables(ctx).FirstOrDefault(x => x.Name == name);

    public ValueReference<SoftEvaluationContext, TypeMirror, Value> GetParameter(SoftEvaluationContext ctx, string name) =>
      GetParameters(ctx).FirstOrDefault(x => x.Name == name);

    public ValueReference<SoftEvaluationContext, TypeMirror, Value> GetThisReference(SoftEvaluationContext ctx)
    {
      // Static methods have no this; a hoisted this wins over the frame's own, which is read-only.
      if (ctx.Frame.Method.IsStatic)
        return null;
      return MetadataObjectAdapter?.GetHoistedThisReference(ctx) ?? new ThisValueReference(this, ctx, ObjectValueFlags.ReadOnly);
    }

    public ValueReference<SoftEvaluationContext, TypeMirror, Value> GetCurrentException(SoftEvaluationContext ctx)
    {
      var exception = SoftSession.GetCurrentException(ctx.Thread);
      // The current exception of the context's thread is shown as "$exception"; when there is
      // none, null is returned.
      return exception == null ? null : LiteralValueReference.CreateTargetObjectLiteral(this, ctx, "$exception", exception);
    }

    #endregion

    #region Members

    public IEnumerable<ValueReference<SoftEvaluationContext, TypeMirror, Value>> GetMembers(SoftEvaluationContext ctx, IDebuggerHierarchicalObject objectSource,
      TypeMirror type, Value co) => GetMembers(ctx, objectSource, type, co, AllMembers);

    private IEnumerable<ValueReference<SoftEvaluationContext, TypeMirror, Value>> GetMembers(SoftEvaluationContext ctx, IDebuggerHierarchicalObject objectSource,
      TypeMirror type, Value co, BindingFlags flags)
    {
      // Instance fields of an object mirror share one batch, each field added as it is yielded;
      // strings, arrays and non-object values get none, and static fields are never batched.
      var batch = co is ObjectMirror obj && !(co is StringMirror) && !(co is ArrayMirror) ? new FieldReferenceBatch(obj) : null;
      // Names are first come, first served across the whole walk. Since the walk goes from the
      // type to its bases, a derived member hides a base member of the same name, and a field
      // hides a later property of that name.
      var seen = new HashSet<string>();
      for (var current = type; current != null; current = current.BaseType)
      {
        foreach (var field in current.GetFields())
        {
          // With no object, only static members are listed.
          if (!Matches(flags, field.IsStatic, field.IsPublic) || (co == null && !field.IsStatic) || !seen.Add(field.Name))
            continue;
          // Constants are skipped except in enums, where they are the members; compiler-generated
          // backing fields are skipped as well.
          if (field.IsLiteral && !current.IsEnum || SpecialSymbolHelper?.IsCompilerGeneratedBackingField(field) == true)
            continue;
          if (!field.IsStatic)
            batch?.Add(field);
          yield return new FieldValueReference(this, ctx, field, co, current, null, ObjectValueFlags.Field, field.IsStatic ? null : batch) {ParentSource = objectSource};
        }

        foreach (var property in current.GetProperties())
        {
          var getter = property.GetGetMethod(true);
          // Indexers (getters with parameters) and properties without a getter are left out; a
          // non-public getter still counts, matched against the flags by its own visibility and
          // static-ness.
          if (getter == null || getter.GetParameters().Length > 0 || !Matches(flags, getter.IsStatic, getter.IsPublic) || (co == null && !getter.IsStatic)
              || !seen.Add(property.Name))
            continue;
          yield return new PropertyValueReference(this, ctx, property, co, current) {ParentSource = objectSource};
        }

        // DeclaredOnly stops the walk after the first type.
        if ((flags & BindingFlags.DeclaredOnly) != 0)
          yield break;
      }
    }

    /// <summary>
    /// Both the static-or-instance bit and the public-or-non-public bit must be set: Public |
    /// Instance rejects a private instance field because NonPublic is missing.
    /// </summary>
    private static bool Matches(BindingFlags flags, bool isStatic, bool isPublic) =>
      (flags & (isStatic ? BindingFlags.Static : BindingFlags.Instance)) != 0 && (flags & (isPublic ? BindingFlags.Public : BindingFlags.NonPublic)) != 0;

    public IEnumerable<ValueReference<SoftEvaluationContext, TypeMirror, Value>> GetMembersSorted(SoftEvaluationContext ctx, IDebuggerHierarchicalObject objectSource,
      TypeMirror type, Value co) => GetMembersSorted(ctx, objectSource, type, co, AllMembers);

    /// <summary>
    /// The ordinal sort puts upper case before lower case, so "Zeta" comes before "alpha"; ToList
    /// runs the lazy walk once.
    /// </summary>
    public IEnumerable<ValueReference<SoftEvaluationContext, TypeMirror, Value>> GetMembersSorted(SoftEvaluationContext ctx, IDebuggerHierarchicalObject objectSource,
      TypeMirror type, Value co, BindingFlags bindingFlags) =>
      GetMembers(ctx, objectSource, type, co, bindingFlags).OrderBy(x => x.Name, StringComparer.Ordinal).ToList();

    public ValueReference<SoftEvaluationContext, TypeMirror, Value> GetMember(SoftEvaluationContext ctx, IDebuggerHierarchicalObject objectSource, Value co, string name) =>
      GetMember(ctx, objectSource, GetValueType(ctx, co), co, name);

    /// <summary>
    /// Takes the first match in walk order, which is the most derived member of that name.
    /// </summary>
    public ValueReference<SoftEvaluationContext, TypeMirror, Value> GetMember(SoftEvaluationContext ctx, IDebuggerHierarchicalObject objectSource, TypeMirror type,
      Value co, string name) => GetMembers(ctx, objectSource, type, co, AllMembers).FirstOrDefault(x => x.Name == name);

    public bool HasMembers(SoftEvaluationContext ctx, TypeMirror type, Value co, BindingFlags bindingFlags) =>
      GetMembers(ctx, null, type, co, bindingFlags).Any();

    public bool HasMember(SoftEvaluationContext ctx, TypeMirror type, string memberName, BindingFlags bindingFlags = AllMembers)
    {
      for (var current = type; current != null; current = current.BaseType)
      {
        // Fields and properties are found by name alone; only the method lookup honours the
        // binding flags.
        if (current.GetField(memberName) != null || current.GetProperty(memberName) != null || current.GetMethodsByNameFlags(memberName, bindingFlags, false).Length > 0)
          return true;
        if ((bindingFlags & BindingFlags.DeclaredOnly) != 0)
          break;
      }
      return false;
    }

    public ValueReference<SoftEvaluationContext, TypeMirror, Value> GetIndexerReference(SoftEvaluationContext ctx, Value target, Value[] indices) =>
      GetIndexerReference(ctx, target, GetValueType(ctx, target), indices);

    public ValueReference<SoftEvaluationContext, TypeMirror, Value> GetIndexerReference(SoftEvaluationContext ctx, Value target, TypeMirror type, Value[] indices)
    {
      if (target is ArrayMirror array)
      {
        // Each array index is converted to int and the indices are combined into one absolute
        // index, one index per dimension.
        var index = indices.Select(x => System.Convert.ToInt32(TargetObjectToObject(ctx, x), CultureInfo.InvariantCulture)).ToArray();
        return new ArrayElementReference(this, ctx, array, array.GetAbsoluteIndex(index));
      }
      // Anything else runs get_Item in the debuggee, and the result is wrapped as a literal named
      // "this[]".
      var result = Invocator.InvokeInstanceMethod(ctx, type, target, "get_Item", EmptyTypeArray, null, indices).Result;
      return LiteralValueReference.CreateTargetObjectLiteral(this, ctx, "this[]", result);
    }

    public void GetNamespaceContents(SoftEvaluationContext ctx, string namspace, out string[] childNamespaces, out string[] childTypes)
    {
      // For namespace "A", a type in "A" is a child type and a type in "A.B.C" adds child
      // namespace "A.B"; with no namespace, every namespace adds its first part. Nested types are
      // never listed.
      var prefix = string.IsNullOrEmpty(namspace) ? "" : namspace + ".";
      var namespaces = new HashSet<string>();
      var types = new HashSet<string>();
      foreach (var type in SoftSession.AppDomainsManager.GetAllModuleInfos().SelectNotNull(x => x.Metadata?.MetadataAssembly).SelectMany(x => x.GetTypes()))
      {
        var typeNamespace = type.NamespaceName ?? "";
        if (typeNamespace == (namspace ?? "") && !type.IsNested)
          types.Add(type.FullyQualifiedName);
        else if (typeNamespace.StartsWith(prefix, StringComparison.Ordinal) && typeNamespace.Length > prefix.Length)
          namespaces.Add(prefix + typeNamespace.Substring(prefix.Length).Split('.')[0]);
      }
      childNamespaces = namespaces.OrderBy(x => x).ToArray();
      childTypes = types.OrderBy(x => x).ToArray();
    }

    public string[] GetImportedExtensionMethodNamespaces(SoftEvaluationContext ctx) => ctx.Options.NamespaceImports;

    public IEnumerable<MetadataReferenceForRoslyn> GetMetadataReferencesForRoslyn(SoftEvaluationContext ctx) =>
      SoftSession.AppDomainsManager.GetMetadataReferencesForRoslyn(ctx.Domain);

    #endregion

    #region Values made and converted

    public ICollectionAdaptor<TypeMirror, Value> CreateArrayAdaptor(SoftEvaluationContext ctx, Value arr) => new ArrayAdaptor((ArrayMirror) arr);
    public IStringAdaptor CreateStringAdaptor(SoftEvaluationContext ctx, Value str) => new StringAdaptor(((StringMirror) str).Value);

    public int[] GetArrayDimensions(SoftEvaluationContext ctx, Value val) => new ArrayAdaptor((ArrayMirror) val).GetDimensions();

    public Value CreateValue(SoftEvaluationContext ctx, object value) => SoftSession.VirtualMachine.CreateValue(value, ctx.Domain);

    public Value CreateValue(SoftEvaluationContext ctx, TypeMirror type, params Value[] args)
    {
      // Creation may run a constructor, so method evaluation must be allowed first.
      ctx.AssertMethodEvaluationAllowed();
      args = args ?? EmptyValueArray;
      // A struct with no arguments is made without running any constructor.
      if (type.IsValueType && args.Length == 0)
        return type.NewInstance();
      // The constructor is resolved from the runtime types of the arguments, as for a call;
      // without a selected candidate no constructor fits.
      var resolution = MethodResolver.ResolveMethod(ctx, type, ".ctor", EmptyTypeArray, args.Select(x => GetValueType(ctx, x)).ToArray(), false);
      var constructor = (resolution as Mono.Debugging.Evaluation.OverloadResolution.ResolutionResult<TypeMirror, MethodMirror>)?.SelectedCandidate?.Method
                        ?? throw new EvaluatorException($"Constructor not found for type {type.FullName}");
      try
      {
        return type.NewInstance(ctx.Thread, constructor, args);
      }
      finally
      {
        // The debuggee timestamp advances even when the constructor throws, since the debuggee may
        // already have changed.
        SoftSession.IncrementDebuggeeTimestamp();
      }
    }

    /// <summary>
    /// The type is ignored: every null is the same kind of primitive with a null value.
    /// </summary>
    public Value CreateNullValue(SoftEvaluationContext ctx, TypeMirror type) => new PrimitiveValue(SoftSession.VirtualMachine, null);
    public Value GetBaseValue(SoftEvaluationContext ctx, Value val) => val;
    public Value CreateTypeObject(SoftEvaluationContext ctx, TypeMirror type) => type.GetTypeObject();
    public Value CreateByteArray(SoftEvaluationContext ctx, byte[] values) => ctx.Domain.CreateByteArray(values);

    /// <summary>
    /// Each byte becomes a debuggee value, and they are written from index 0 onwards.
    /// </summary>
    public void SetByteArray(SoftEvaluationContext ctx, Value array, byte[] values) =>
      ((ArrayMirror) array).SetValues(0, values.Select(x => (Value) SoftSession.VirtualMachine.CreateValue(x)).ToArray());

    public Value CreateArray(SoftEvaluationContext ctx, TypeMirror type, Value[] values)
    {
      var arrayType = GetType(ctx, "System.Array");
      // The array is made by calling Array.CreateInstance in the debuggee with the element type
      // object and the length, then filled with one SetValues call; an empty array skips the fill.
      var array = (ArrayMirror) Invocator.InvokeStaticMethod(ctx, arrayType, "CreateInstance", type.GetTypeObject(), CreateValue(ctx, values.Length)).Result;
      if (values.Length > 0)
        array.SetValues(0, values);
      return array;
    }

    /// <summary>
    /// Both loaders run System.Reflection.Assembly methods inside the debuggee.
    /// </summary>
    public Value LoadAssemblyFrom(SoftEvaluationContext ctx, string location) =>
      Invocator.InvokeStaticMethod(ctx, GetType(ctx, "System.Reflection.Assembly"), "LoadFrom", CreateValue(ctx, location)).Result;

    public Value LoadAssembly(SoftEvaluationContext ctx, byte[] assembly) =>
      Invocator.InvokeStaticMethod(ctx, GetType(ctx, "System.Reflection.Assembly"), "Load", CreateByteArray(ctx, assembly)).Result;

    public decimal? ObjectToDecimal(SoftEvaluationContext ctx, Value obj)
    {
      var value = TargetObjectToObject(ctx, obj);
      // Strings are left out although they are convertible; enums, arrays and objects give
      // presentations and so give null; a bool gives 1 or 0.
      return value is IConvertible convertible && !(value is string) ? convertible.ToDecimal(CultureInfo.InvariantCulture) : (decimal?) null;
    }

    public Value TryCast(SoftEvaluationContext ctx, Value val, TypeMirror toType)
    {
      // Null casts to anything; an assignable value comes back unchanged, and any other value as
      // null.
      if (val == null || val.IsNull())
        return val;
      var type = GetValueType(ctx, val);
      return toType.IsAssignableFrom(type) ? val : null;
    }

    public Value Cast(SoftEvaluationContext ctx, Value obj, TypeMirror targetType) =>
      TryConvert(ctx, obj, targetType) ?? throw new EvaluatorException($"Can't cast a value of type {GetValueTypeName(ctx, obj)} to {targetType.FullName}");

    public Value Convert(SoftEvaluationContext ctx, Value obj, TypeMirror targetType) => Cast(ctx, obj, targetType);

    /// <summary>A primitive is converted to the primitive type (or the enum's underlying type); anything else must be assignable.</summary>
    public Value TryConvert(SoftEvaluationContext ctx, Value obj, TypeMirror targetType)
    {
      // Null fails for a value type and stays null for a reference type.
      if (obj == null || obj.IsNull())
        return targetType.IsValueType ? null : obj;
      if (obj is PrimitiveValue primitive && (targetType.IsPrimitive || targetType.IsEnum))
      {
        var target = targetType.IsEnum ? targetType.EnumUnderlyingType : targetType;
        // The target is looked up by full name among the debugger's own .NET types, which finds
        // core library types such as System.Int32; an unknown name fails the conversion.
        var clrType = System.Type.GetType(target.FullName);
        if (clrType == null)
          return null;
        try
        {
          // ChangeType rounds and checks range: 2.7 to int gives 3, and 300 to byte overflows and
          // gives null.
          var converted = new PrimitiveValue(SoftSession.VirtualMachine, System.Convert.ChangeType(primitive.Value, clrType, CultureInfo.InvariantCulture));
          // For an enum, the converted underlying value is wrapped as an enum of the target type.
          return targetType.IsEnum ? SoftSession.VirtualMachine.CreateEnumMirror(targetType, converted) : (Value) converted;
        }
        catch (Exception e) when (e is InvalidCastException || e is OverflowException || e is FormatException)
        {
          return null;
        }
      }
      // Values that are not primitives are never converted, only checked for assignability.
      return TryCast(ctx, obj, targetType);
    }

    public Value GetProxyObject(SoftEvaluationContext ctx, Value obj) => obj;
    public Value GetPointerUnderlyingValue(SoftEvaluationContext ctx, Value obj) => ((PointerValue) obj).Value;
    public uint GetSizeOfType(SoftEvaluationContext ctx, TypeMirror valueType) => (uint) valueType.GetValueSize();
    public long GetPointerAddress(SoftEvaluationContext ctx, Value pointer) => ((PointerValue) pointer).Address;

    public Value GetValueAtAddress(SoftEvaluationContext ctx, TypeMirror valueType, long address)
    {
      // The pointer type "T*" must already be found by name; the address is then read as a pointer
      // to T and its target returned.
      var pointerType = GetType(ctx, valueType.FullName + "*") ?? throw new EvaluatorException($"Pointer type of {valueType.FullName} is not loaded");
      return new PointerValue(SoftSession.VirtualMachine, pointerType, address).Value;
    }

    #endregion

    #region Calls

    /// <summary>
    /// Runs the call and waits for it as long as the timeout allows; a call that does not end in time is aborted and
    /// reported as a timeout.
    /// </summary>
    public OperationResult<Value> InvokeSync(AsyncOperationBase<Value> operation, int timeout)
    {
      // Busy state is raised before the call and cleared in finally, even when the call fails or
      // times out.
      BusyStateChanged?.Invoke(this, new BusyStateEventArgs(true, operation.Description));
      try
      {
        var task = operation.InvokeAsync();
        // A timeout of 0 or less waits forever.
        if (!task.Wait(timeout <= 0 ? -1 : timeout))
        {
          operation.Abort();
          // After Abort, the task gets one second to wind down before the timeout is reported.
          task.Wait(1000);
          throw new EvaluationTimeoutException();
        }
        return task.Result;
      }
      catch (AggregateException e)
      {
        // Only the first inner failure is used: a cancellation reads as an aborted call, an
        // EvaluatorException passes through, and anything else is rewrapped with its message.
        var inner = e.Flatten().InnerExceptions.FirstOrDefault() ?? e;
        if (inner is TaskCanceledException)
          throw new EvaluatorException($"The call of {operation.Description} was aborted");
        if (inner is EvaluatorException)
          throw inner;
        throw new EvaluatorException(inner.Message);
      }
      finally
      {
        BusyStateChanged?.Invoke(this, new BusyStateEventArgs(false, operation.Description));
      }
    }

    #endregion

    private sealed class StringAdaptor : IStringAdaptor
    {
      public StringAdaptor(string value)
      {
        // A null string becomes empty, so Length and Substring need no null check.
        Value = value ?? "";
      }

      public string Value { get; }
      public int Length => Value.Length;
      public string Substring(int index, int length) => Value.Substring(index, length);
    }
  }
}
