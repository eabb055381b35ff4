/*
 * Sets out what an interpreter needs from its host to run code against a debugged frame, for any
 * value representation TValue. Locals and arguments are read and written by index. Primitives and
 * strings are wrapped into TValue and unwrapped again. Memory is copied in both directions, and
 * objects, arrays, fields, boxes and delegates are built or read. Most members that take a type
 * pair an IMetadataType with a substitution dictionary from generic arguments to concrete types,
 * so open generic metadata is resolved at each call.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Metadata.Reader.API;

namespace Mono.Debugging.Evaluation.NewGen.VirtualExecution
{
  /// <summary>
  /// TValue has no constraint, and members marked CanBeNull may return a C# null. A target-side
  /// null is a non-null TValue made by CreateNullReference and tested with IsNull.
  /// </summary>
  public interface IInterpreterContext<TValue> {
    [NotNull]
    IClrArithmetic ClrArithmetic { get; }

    bool TargetIs64Bit { get; }

    [NotNull]
    IMetadataType[] GetFrameGenericTypeArguments();

    [NotNull]
    IMetadataType[] GetFrameGenericMethodArguments();

    /// <summary>
    /// Locals are addressed by index, and GetLocalsCount gives how many there are. GetLocalAddress
    /// returns the address as a TValue, so it can be passed to CopyValueToMemory or
    /// SetReferenceToAddress, which take their address as a TValue.
    /// </summary>
    TValue GetLocal(int index);
    void SetLocal(int index, [NotNull] TValue value);
    TValue GetLocalAddress(int index);

    /// <summary>
    /// Gives an address-form TValue for an existing value, usable where the members below expect an
    /// address.
    /// </summary>
    TValue GetValueAddress([NotNull] TValue value);

    TValue GetArgument(int index);
    void SetArgument(int index, [NotNull] TValue value);

    [NotNull]
    TValue CreateStringValue([NotNull] string value);

    [NotNull]
    TValue CreatePrimitiveValue(object value);
    /// <summary>
    /// The out flag reports whether the returned primitive is a pointer address rather than an
    /// ordinary number, so callers can tell the two apart.
    /// </summary>
    object AsPrimitive([NotNull] TValue value, out bool isPointerAddress);
    [CanBeNull]
    string AsString(TValue value);
    bool IsZeroOrNull(TValue value);
    /// <summary>
    /// Returns nothing, so it acts on the storage the given TValue stands for rather than producing
    /// a new value.
    /// </summary>
    void FillZeros(TValue value);
    bool IsNull([NotNull] TValue value);
    [NotNull] TValue CreateNullReference();
    /// <summary>
    /// Takes a type and a substitution so the null gets a declared type; the parameterless overload
    /// takes no type.
    /// </summary>
    [NotNull] TValue CreateNullReference([NotNull] IMetadataType type, [NotNull] IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

    /// <summary>
    /// Both reads start from a raw long address. One is keyed by an ElementType; the other by a
    /// metadata type whose generic parameters are filled from the substitution.
    /// </summary>
    TValue CopyValueFromMemory(long address, ElementType elementType);

    TValue CopyValueFromMemory(long address, IMetadataType metadataType,
      [NotNull] IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

    bool IsReferenceValue([NotNull] TValue value);
    /// <summary>
    /// The address comes back as ulong, while GetReferenceFromAddress and CopyValueFromMemory take
    /// long, so a round trip needs a conversion.
    /// </summary>
    [NotNull]
    ulong GetReferenceAddress(TValue referenceValue);

    TValue GetReferenceFromAddress(long address);

    /// <summary>
    /// Here the address is itself a TValue, for example one from GetLocalAddress or
    /// GetValueAddress, not a raw long as in CopyValueFromMemory.
    /// </summary>
    void CopyValueToMemory(TValue address, TValue value, ElementType elementType);

    void CopyValueToMemory(TValue address, TValue value, IMetadataType metadataType,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

    void SetReferenceToAddress([NotNull] TValue address, [NotNull] TValue value);

    /// <summary>
    /// args may be null. NewObjectNoConstructor is the variant that allocates from a type alone,
    /// without naming a constructor.
    /// </summary>
    [NotNull]
    TValue NewObject([NotNull] MethodSpecification ctor,
      [NotNull] IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
      [CanBeNull] TValue[] args);

    TValue NewObjectNoConstructor([NotNull] IMetadataType metadataType,
      [NotNull] IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

    /// <summary>
    /// objRef supplies the instance whose field is read; static fields use GetStaticFieldValue,
    /// which takes no object.
    /// </summary>
    TValue GetFieldValue(FieldSpecification fieldSpecification,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution, TValue objRef);

    void SetFieldValue(FieldSpecification fieldSpecification,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution, TValue objRef, TValue valueToSet);

    TValue GetStaticFieldValue(FieldSpecification fieldSpecification,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

    void SetStaticFieldValue(FieldSpecification fieldSpecification,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution, TValue valueToSet);

    [NotNull]
    TValue NewSzArray([NotNull] IMetadataType elementType, [NotNull] IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
      int size);

    uint GetArrayLength(TValue arrayValue);

    /// <summary>
    /// The result may be null; NormalizeReturnValue takes the declared return type, its
    /// substitution and a raw return value.
    /// </summary>
    [CanBeNull]
    TValue CallMethod([NotNull] MethodInstantiation methodInstantiation,
      [NotNull] IDictionary<IMetadataGenericArgument, IMetadataType> substitution, [NotNull] TValue[] args);

    /// <summary>
    /// Both the reinterpretation type and its substitution are optional here and in BoxThis.
    /// </summary>
    TValue Box([NotNull] TValue value, [CanBeNull] IMetadataType reinterpretAsType,
      [CanBeNull] IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

    TValue BoxThis(TValue value, [CanBeNull] IMetadataType reinterpretAsType,
      [CanBeNull] IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

    TValue NormalizeReturnValue(IMetadataType returnType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution, TValue returnValue);

    int GetLocalsCount();
    [CanBeNull]
    IMetadataType GetValueMetadataType([NotNull] TValue value);
    /// <summary>
    /// indices is a params array, so a one-dimensional access passes a single index and a
    /// multidimensional one passes one per rank.
    /// </summary>
    [NotNull]
    TValue GetArrayElement([NotNull] TValue arrayReference, [NotNull] params int[] indices);

    void SetArrayElement([NotNull] TValue arrayReference, [NotNull] TValue newValue, [NotNull] params int[] indices);

    TValue Unbox([NotNull] IMetadataType metadataType,
      [NotNull] IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
      [NotNull] TValue value);

    void CopyTo(TValue source, TValue dest);

    /// <summary>
    /// Returns nothing, so a refusal can only surface as an exception.
    /// </summary>
    void AssertTargetInvokeAllowed();

    ISet<IMetadataType> GetComInterfaces(TValue value);
    TValue GetTypeObject(IMetadataType metadataType, IDictionary<IMetadataGenericArgument, IMetadataType> substitution);
    TValue GetMethodAddress(MethodInstantiation methodInstantiation, IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

    /// <summary>
    /// The target object may be null; the delegate type is a class type, not any IMetadataType.
    /// </summary>
    TValue CreateDelegateValue([NotNull] MethodInstantiation targetMethod,
      [NotNull] IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
      [NotNull] IMetadataClassType delegateType, [CanBeNull] TValue targetObjectCanBeNull);

    /// <summary>
    /// Takes a concrete Dictionary rather than the IDictionary the other members use, so callers
    /// must pass that type.
    /// </summary>
    uint SizeOf(IMetadataClassType metadataType, Dictionary<IMetadataGenericArgument, IMetadataType> substitution);

    bool CanBeTreatedAsAddress([NotNull] TValue originValue);

    /// <summary>
    /// Looks up an object by name and may return null.
    /// </summary>
    [CanBeNull]
    TValue GetUserObject([NotNull] string name);
  }
}
