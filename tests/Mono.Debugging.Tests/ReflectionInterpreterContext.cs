/*
 * Lets the evaluator's virtual execution run against real objects of the test process, each held
 * in a mutable Val box. Metadata types and members are turned into runtime Type, MethodBase and
 * FieldInfo by ToType, ToMethod and ToField, which find types by assembly simple name and full
 * name. FromType goes the other way. Calls, field access, arrays and object creation use
 * reflection, and every value entering a typed slot passes through Coerce. Exceptions thrown by
 * the called code are rewrapped as ExpectedInterpreterException, so the interpreter treats them as
 * thrown by the debuggee. Address, memory, delegate and reflection-handle requests throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using Mono.Debugging.Evaluation.NewGen.VirtualExecution;

namespace Mono.Debugging.Tests
{
  /// <summary>A value of the test's "debuggee": an object of this process.</summary>
  public sealed class Val
  {
    /// <summary>
    /// Obj is settable because SetLocal, SetArgument, CopyTo and FillZeros write into an existing
    /// Val. A Val therefore acts as a storage slot, and every holder sees the write.
    /// </summary>
    public Val(object obj) { Obj = obj; }
    public object Obj { get; set; }
    public override string ToString() => Obj?.ToString() ?? "null";
  }

  /// <summary>
  /// The tests' interpreter context: the "debuggee" is this process, reached through reflection. Metadata types map
  /// to the runtime's types by name; calls, fields, arrays and objects are real. Memory, pointers and delegates are
  /// not offered.
  /// </summary>
  public sealed class ReflectionInterpreterContext : InterpreterContextBase<TestContext, Val>
  {
    /// <summary>
    /// Every member lookup uses these flags, so private, static and instance members are all found.
    /// </summary>
    private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    private readonly Assembly myTarget;
    private readonly IMetadataAssembly myTargetMetadata;
    /// <summary>
    /// The arguments are wrapped once, in the constructor, so a SetArgument write is seen by later
    /// GetArgument calls.
    /// </summary>
    private readonly Val[] myArguments;

    public ReflectionInterpreterContext(TestContext context, MetadataLoader loader, Assembly target, IMetadataAssembly targetMetadata, params object[] arguments)
      : base(context, new ClrArithmetic(), loader)
    {
      myTarget = target;
      myTargetMetadata = targetMetadata;
      myArguments = arguments.Select(x => new Val(x)).ToArray();
    }

    /// <summary>
    /// Generic parameters are substituted first, then the type is taken apart recursively. Arrays,
    /// by-refs and pointers wrap their element type. Class types are looked up by name, and any
    /// other kind throws.
    /// </summary>
    private Type ToType(IMetadataType type, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      type = type.SubstituteGenericArguments(substitution);
      switch (type)
      {
        case IMetadataArrayType array:
          var element = ToType(array.ElementType, substitution);
          // A vector becomes T[]. Other arrays use the rank overload; for rank 1 that gives T[*],
          // not T[].
          return array.IsVector ? element.MakeArrayType() : element.MakeArrayType((int) array.Rank);
        case IMetadataReferenceType reference: return ToType(reference.Type, substitution).MakeByRefType();
        case IMetadataPointerType pointer: return ToType(pointer.Type, substitution).MakePointerType();
        case IMetadataClassType classType:
          var name = classType.Type.DeclaringAssemblyName.Name;
          // The target assembly is chosen by simple name first, then an assembly already loaded in
          // the domain, and only then Assembly.Load.
          var assembly = name == myTarget.GetName().Name ? myTarget
            : AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetName().Name == name) ?? Assembly.Load(name);
          var definition = assembly.GetType(classType.Type.FullyQualifiedName, true);
          // Type arguments are applied only when there are some and the type is a generic
          // definition. GetType with true throws if the name is not found.
          return classType.Arguments.Length == 0 || !definition.IsGenericTypeDefinition ? definition
            : definition.MakeGenericType(classType.Arguments.Select(x => ToType(x, substitution)).ToArray());
        default: throw new NotSupportedException($"Type {type} has no runtime type here");
      }
    }

    /// <summary>
    /// The inverse of ToType. An array keeps its rank and whether it is a zero-based vector, and a
    /// generic type becomes its definition plus arguments converted recursively. A type from
    /// another assembly is found through the metadata loader. A non-generic type gets null
    /// arguments.
    /// </summary>
    private IMetadataType FromType(Type type)
    {
      if (type.IsArray)
        return new MetadataArrayType(FromType(type.GetElementType()), (uint) type.GetArrayRank(), type.IsSZArray(), MetadataLoader.GetWellKnownType(ElementType.Array));
      var definition = type.IsGenericType ? type.GetGenericTypeDefinition() : type;
      var owner = type.Assembly == myTarget ? myTargetMetadata : MetadataLoader.TryResolve(AssemblyNameInfo.Create(type.Assembly.GetName()));
      var info = owner.GetTypeInfoFromQualifiedName(definition.FullName, false);
      return new MetadataClassType(info, type.IsGenericType ? type.GetGenericArguments().Select(FromType).ToArray() : null);
    }

    /// <summary>
    /// The owner is the specification's owner type or else the declaring type. The owner's own
    /// generic mapping is added to a copy of the substitution, so the method's generic arguments
    /// can refer to the owner's parameters.
    /// </summary>
    private MethodBase ToMethod(MethodInstantiation instantiation, IDictionary<IMetadataGenericArgument, IMetadataType> substitution)
    {
      var specification = instantiation.MethodSpecification;
      var method = specification.Method;
      var owner = ToType((IMetadataType) specification.OwnerType ?? method.DeclaringType.ToClassType(), substitution);
      var ownerSubstitution = new Dictionary<IMetadataGenericArgument, IMetadataType>(substitution);
      if (specification.OwnerType != null)
        foreach (var pair in specification.OwnerType.GetSubstitution()) ownerSubstitution[pair.Key] = pair.Value;
      // Candidates are first matched by name and parameter count; a .ctor name searches the
      // constructors.
      var candidates = (method.Name == ".ctor" ? owner.GetConstructors(All).Cast<MethodBase>() : owner.GetMethods(All))
        .Where(x => x.Name == method.Name && x.GetParameters().Length == method.Parameters.Length).ToList();
      // Overloads with the same count are told apart by the simple names of their parameter types.
      // Single then throws if none is left or the call is still ambiguous.
      if (candidates.Count > 1)
        candidates = candidates.Where(x => x.GetParameters().Select(p => p.ParameterType.Name)
          .SequenceEqual(method.Parameters.Select(p => SimpleName(p.Type)))).ToList();
      var result = candidates.Single();
      // Only a generic method definition is instantiated, using the instantiation's arguments
      // under the owner substitution.
      if (result is MethodInfo info && info.IsGenericMethodDefinition)
        result = info.MakeGenericMethod(instantiation.GenericArguments.Select(x => ToType(x, ownerSubstitution)).ToArray());
      return result;
    }

    /// <summary>
    /// Turns a metadata full name into something comparable with Type.Name. "A.B`1[C]" is cut at
    /// the bracket and then after the last dot, giving "B`1". "Ns.Outer+Inner" gives "Inner". An
    /// array keeps its brackets: "System.Int32[]" gives "Int32[]".
    /// </summary>
    private static string SimpleName(IMetadataType type)
    {
      var name = type.FullName;
      var bracket = name.IndexOf('[');
      if (bracket > 0 && !(type is IMetadataArrayType)) name = name.Substring(0, bracket);
      return name.Substring(name.LastIndexOfAny(new[] {'.', '+'}) + 1);
    }

    /// <summary>
    /// The field is looked up by name on the owner type, or on the declaring type when there is no
    /// owner.
    /// </summary>
    private FieldInfo ToField(FieldSpecification field, IDictionary<IMetadataGenericArgument, IMetadataType> substitution) =>
      ToType((IMetadataType) field.OwnerType ?? field.Field.DeclaringType.ToClassType(), substitution).GetField(field.Field.Name, All);

    /// <summary>
    /// Reflection wraps an exception thrown by the called code in TargetInvocationException. The
    /// inner exception is taken out and passed to the interpreter as the debuggee's own. Other
    /// exceptions, such as a binding mismatch, pass through unchanged.
    /// </summary>
    private static Val Invoke(Func<object> call)
    {
      try
      {
        return new Val(call());
      }
      catch (TargetInvocationException e)
      {
        throw new ExpectedInterpreterException(e.InnerException);
      }
    }

    /// <summary>
    /// Frames here never have generic arguments.
    /// </summary>
    public override IMetadataType[] GetFrameGenericTypeArguments() => new IMetadataType[0];
    public override IMetadataType[] GetFrameGenericMethodArguments() => new IMetadataType[0];
    /// <summary>The locals of the paused frame an evaluation method runs in.</summary>
    public Val[] Locals { get; set; } = new Val[0];

    public override int GetLocalsCount() => Locals.Length;
    public override Val GetLocal(int index) => Locals[index];
    /// <summary>
    /// Writes into the existing Val instead of replacing it in the array, so anyone holding that
    /// Val sees the new value.
    /// </summary>
    public override void SetLocal(int index, Val value) => Locals[index].Obj = value.Obj;
    public override Val GetArgument(int index) => myArguments[index];
    public override void SetArgument(int index, Val value) => myArguments[index].Obj = value.Obj;
    public override Val CreateStringValue(string value) => new Val(value);
    public override Val CreatePrimitiveValue(object value) => new Val(value);

    /// <summary>
    /// A bool is handed to the interpreter as 1 or 0, matching its integer stack. A value is never
    /// reported as a pointer address.
    /// </summary>
    public override object AsPrimitive(Val value, out bool isPointerAddress)
    {
      isPointerAddress = false;
      return value.Obj is bool b ? (b ? 1 : 0) : value.Obj;
    }

    public override string AsString(Val value) => (string) value.Obj;
    public override bool IsNull(Val value) => value.Obj == null;
    /// <summary>
    /// True for null, for false, and for any convertible value other than a string whose decimal
    /// value is 0. Strings are left out so that "0" does not count as zero.
    /// </summary>
    public override bool IsZeroOrNull(Val value) =>
      value.Obj == null || value.Obj is bool b && !b || value.Obj is IConvertible c && !(value.Obj is string) && Convert.ToDecimal(c) == 0;
    /// <summary>
    /// Swaps the object for a default instance of the same runtime type, so a boxed 5 becomes 0.
    /// Null stays null.
    /// </summary>
    public override void FillZeros(Val value) => value.Obj = value.Obj == null ? null : Activator.CreateInstance(value.Obj.GetType());
    public override Val CreateNullReference() => new Val(null);
    public override Val CreateNullReference(IMetadataType type, IDictionary<IMetadataGenericArgument, IMetadataType> substitution) => new Val(null);
    /// <summary>
    /// Null counts as a reference. Any object of a non-value type does too.
    /// </summary>
    public override bool IsReferenceValue(Val value) => value.Obj == null || !value.Obj.GetType().IsValueType;

    public override Val NewObject(MethodSpecification ctor, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, Val[] args)
    {
      // A constructor has no generic arguments of its own, so the instantiation passes an empty
      // list.
      var constructor = (ConstructorInfo) ToMethod(new MethodInstantiation(ctor, new IMetadataType[0]), substitution);
      return Invoke(() => constructor.Invoke(args.Select(x => x.Obj).ToArray()));
    }

    /// <summary>
    /// The object is created with zeroed fields and no constructor is run.
    /// </summary>
    public override Val NewObjectNoConstructor(IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution) =>
      new Val(System.Runtime.Serialization.FormatterServices.GetUninitializedObject(ToType(metadataType, substitution)));

    public override Val GetFieldValue(FieldSpecification field, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, Val objRef) =>
      new Val(ToField(field, substitution).GetValue(objRef.Obj));

    /// <summary>
    /// The value is coerced to the field's type, because the interpreter can hold, for example, an
    /// int for a bool field.
    /// </summary>
    public override void SetFieldValue(FieldSpecification field, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, Val objRef, Val valueToSet) =>
      ToField(field, substitution).SetValue(objRef.Obj, Coerce(valueToSet.Obj, ToField(field, substitution).FieldType));

    public override Val GetStaticFieldValue(FieldSpecification field, IDictionary<IMetadataGenericArgument, IMetadataType> substitution) =>
      new Val(ToField(field, substitution).GetValue(null));

    public override void SetStaticFieldValue(FieldSpecification field, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, Val valueToSet) =>
      ToField(field, substitution).SetValue(null, Coerce(valueToSet.Obj, ToField(field, substitution).FieldType));

    public override Val NewSzArray(IMetadataType elementType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, int size) =>
      new Val(Array.CreateInstance(ToType(elementType, substitution), size));

    /// <summary>
    /// The array's length is returned as uint.
    /// </summary>
    public override uint GetArrayLength(Val arrayValue) => (uint) ((Array) arrayValue.Obj).Length;
    public override Val GetArrayElement(Val arrayReference, params int[] indices) =>
      AsDebuggeeException(() => new Val(((Array) arrayReference.Obj).GetValue(indices)));

    /// <summary>
    /// The new value is coerced to the array's element type. For example, int 1 stored into a
    /// bool[] becomes true.
    /// </summary>
    public override void SetArrayElement(Val arrayReference, Val newValue, params int[] indices)
    {
      var array = (Array) arrayReference.Obj;
      AsDebuggeeException(() => { array.SetValue(Coerce(newValue.Obj, array.GetType().GetElementType()), indices); return null; });
    }

    /// <summary>What the runtime throws here is what the debuggee would have thrown.</summary>
    private static Val AsDebuggeeException(Func<Val> action)
    {
      try
      {
        return action();
      }
      catch (Exception e) when (e is IndexOutOfRangeException || e is InvalidCastException || e is ArgumentException)
      {
        // Only these three exception types count as the debuggee's exceptions. Any other exception
        // escapes as a failure of the context itself.
        throw new ExpectedInterpreterException(e);
      }
    }

    /// <summary>
    /// For an instance method, args[0] is the receiver and the rest map to the parameters by index.
    /// For example, an instance method taking one bool, called with [obj, 1], has offset 1, so
    /// values become [true]. A void method gives null instead of a Val.
    /// </summary>
    public override Val CallMethod(MethodInstantiation method, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, Val[] args)
    {
      var target = ToMethod(method, substitution);
      var parameters = target.GetParameters();
      var offset = target.IsStatic ? 0 : 1;
      var values = args.Skip(offset).Select((x, i) => Coerce(x.Obj, parameters[i].ParameterType)).ToArray();
      var result = Invoke(() => target.Invoke(target.IsStatic ? null : args[0].Obj, values));
      return target is MethodInfo info && info.ReturnType == typeof(void) ? null : result;
    }

    /// <summary>
    /// With no reinterpret type, the object is kept unchanged. Otherwise it is coerced, so an int
    /// can come out as an enum or a bool.
    /// </summary>
    public override Val Box(Val value, IMetadataType reinterpretAsType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution) =>
      new Val(reinterpretAsType == null ? value.Obj : Coerce(value.Obj, ToType(reinterpretAsType, substitution)));

    public override Val Unbox(IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, Val value)
    {
      var type = ToType(metadataType, substitution);
      // Unboxing null into a non-nullable value type raises NullReferenceException, and a type
      // mismatch raises InvalidCastException; both are raised as debuggee exceptions. Null is
      // allowed for Nullable<T> and for reference types.
      if (value.Obj == null && type.IsValueType && Nullable.GetUnderlyingType(type) == null) throw new ExpectedInterpreterException(new NullReferenceException());
      if (value.Obj != null && !type.IsInstanceOfType(value.Obj)) throw new ExpectedInterpreterException(new InvalidCastException());
      return new Val(value.Obj);
    }

    /// <summary>
    /// The raw return value is coerced to the declared return type.
    /// </summary>
    public override Val NormalizeReturnValue(IMetadataType returnType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, Val returnValue) =>
      new Val(Coerce(returnValue.Obj, ToType(returnType, substitution)));

    /// <summary>
    /// Null has no runtime type, so it has no metadata type either.
    /// </summary>
    public override IMetadataType GetValueMetadataType(Val value) => value.Obj == null ? null : FromType(value.Obj.GetType());
    public override void CopyTo(Val source, Val dest) => dest.Obj = source.Obj;
    /// <summary>
    /// The returned Val holds the runtime System.Type itself.
    /// </summary>
    public override Val GetTypeObject(IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution) => new Val(ToType(metadataType, substitution));

    /// <summary>
    /// Marshal.SizeOf gives the marshalled size, which can differ from the managed size; for
    /// example, bool marshals as 4 bytes.
    /// </summary>
    public override uint SizeOf(IMetadataClassType metadataType, Dictionary<IMetadataGenericArgument, IMetadataType> substitution) =>
      (uint) System.Runtime.InteropServices.Marshal.SizeOf(ToType(metadataType, substitution));

    /// <summary>Stack values are int32/int64/double; a typed slot gets the value converted to its type.</summary>
    private static object Coerce(object value, Type type)
    {
      // A null value, a void target, or a value already of the target type is returned unchanged.
      if (value == null || type == typeof(void) || type.IsInstanceOfType(value) && !(type == typeof(object) && value is bool)) return value;
      // Any integer becomes a bool by comparing it with zero, so 2 gives true.
      if (type == typeof(bool)) return Convert.ToInt64(value) != 0;
      // The integer is turned into the enum member with that underlying value.
      if (type.IsEnum) return Enum.ToObject(type, value);
      // Other primitive targets use ChangeType. For example, long 5 becomes int 5, and a value out
      // of range throws OverflowException.
      if (type.IsPrimitive && value is IConvertible) return Convert.ChangeType(value, type);
      return value;
    }

    /// <summary>
    /// Builds the exception that every unsupported member throws, named by the feature it lacks.
    /// </summary>
    private static Exception NotHere(string what) => new NotSupportedException(what + " is not offered by the reflection context");

    public override long GetValueAddress(Val value) => throw NotHere("Addresses");
    public override void SetByRefLocalPointerToValue(int index, Val value) => throw NotHere("By-ref locals");
    public override Val CopyValueFromMemory(long address, ElementType elementType) => throw NotHere("Memory");
    public override Val CopyValueFromMemory(long address, IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution) => throw NotHere("Memory");
    public override ulong GetReferenceAddress(Val referenceValue) => throw NotHere("Addresses");
    public override Val GetReferenceFromAddress(long address) => throw NotHere("Addresses");
    public override void CopyValueToMemory(long address, Val value, ElementType elementType) => throw NotHere("Memory");
    public override void CopyValueToMemory(long address, Val value, IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution) => throw NotHere("Memory");
    public override void WriteReferenceAddressToMemory(long address, Val value) => throw NotHere("Memory");
    /// <summary>
    /// No value here has COM interfaces, so the set is always empty.
    /// </summary>
    public override ISet<IMetadataType> GetComInterfaces(Val value) => new HashSet<IMetadataType>();
    public override Val GetMethodInfo(MethodInstantiation method, IMetadataType genericType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution) => throw NotHere("Reflection handles");
    public override Val GetFieldInfo(FieldSpecification field, IMetadataType genericType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution) => throw NotHere("Reflection handles");
    public override Val GetMethodAddress(MethodInstantiation methodInstantiation, IDictionary<IMetadataGenericArgument, IMetadataType> substitution) => throw NotHere("Method pointers");
    public override Val CreateDelegateValue(MethodInstantiation targetMethod, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, IMetadataClassType delegateType, Val targetObjectCanBeNull) => throw NotHere("Delegates");
    /// <summary>
    /// Values are never addresses or by-refs, so dereferencing a value returns the value itself.
    /// </summary>
    public override bool CanBeTreatedAsAddress(Val originValue) => false;
    public override Val GetUserObject(string name) => throw NotHere("User objects");
    public override Val DereferenceByRef(Val value) => value;
    public override bool IsByRef(Val value) => false;
  }

  internal static class TypeEx
  {
    /// <summary>
    /// Only a zero-based one-dimensional array equals its element type's MakeArrayType(). T[*] and
    /// multi-dimensional arrays fail this test.
    /// </summary>
    public static bool IsSZArray(this Type type) => type.IsArray && type == type.GetElementType().MakeArrayType();
  }
}
