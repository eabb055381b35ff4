/*
 * Declares what an IL interpreter needs from the debuggee as it steps through a method. This
 * covers frame locals and arguments, primitive and string values, raw memory reads and writes,
 * objects, fields, arrays and boxing. It also covers calls, reflection objects and delegates. Most
 * members that take a metadata type, field or method also take a substitution map from generic
 * arguments to concrete types. That lets open generic signatures resolve against the current
 * instantiation. Arithmetic is reached through ClrArithmetic rather than done here.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Metadata.Reader.API;

namespace Mono.Debugging.Evaluation.NewGen.VirtualExecution
{
  public interface IInterpreterContext<TValue>
  {
    IClrArithmetic ClrArithmetic { get; }
    bool TargetIs64Bit { get; }
    IMetadataType[] GetFrameGenericTypeArguments();

    IMetadataType[] GetFrameGenericMethodArguments();

    /// <summary>
    /// Locals and arguments are addressed by index; GetLocalsCount gives the number of locals.
    /// </summary>
    TValue GetLocal(int index);

    void SetLocal(int index, TValue value);

    void SetByRefLocalPointerToValue(int index, TValue value);

    long GetValueAddress(TValue value);

    TValue GetArgument(int index);

    void SetArgument(int index, TValue value);

    TValue CreateStringValue(string value);

    TValue CreatePrimitiveValue(object value);

    /// <summary>
    /// Returns the primitive payload and sets isPointerAddress when that payload is an address
    /// rather than a plain number.
    /// </summary>
    object AsPrimitive(TValue value, out bool isPointerAddress);

    string AsString(TValue value);

    /// <summary>
    /// IsZeroOrNull covers both zero primitives and null references, while IsNull below is the null
    /// test alone.
    /// </summary>
    bool IsZeroOrNull(TValue value);

    void FillZeros(TValue value);

    bool IsNull(TValue value);

    TValue CreateNullReference();

    TValue CreateNullReference(IMetadataType type,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

    /// <summary>
    /// The two read overloads work either by element type or by a metadata type resolved through
    /// the substitution map; CopyValueToMemory mirrors both.
    /// </summary>
    TValue CopyValueFromMemory(long address, ElementType elementType);

    TValue CopyValueFromMemory(long address, IMetadataType metadataType,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

    bool IsReferenceValue(TValue value);

    ulong GetReferenceAddress(TValue referenceValue);

    TValue GetReferenceFromAddress(long address);

    void CopyValueToMemory(long address, TValue value, ElementType elementType);

    void CopyValueToMemory(long address, TValue value, IMetadataType metadataType,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

    void WriteReferenceAddressToMemory(long address, TValue value);

    /// <summary>
    /// NewObject runs the given constructor with args, while NewObjectNoConstructor creates the
    /// type without running one.
    /// </summary>
    TValue NewObject(MethodSpecification ctor,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution, TValue[] args);

    TValue NewObjectNoConstructor(IMetadataType metadataType,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution);


    TValue GetFieldValue(FieldSpecification fieldSpecification,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution, TValue objRef);

    void SetFieldValue(FieldSpecification fieldSpecification,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution, TValue objRef, TValue valueToSet);


    TValue GetStaticFieldValue(FieldSpecification fieldSpecification,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

    void SetStaticFieldValue(FieldSpecification fieldSpecification,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution, TValue valueToSet);

    TValue NewSzArray(IMetadataType elementType,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution, int size);

    uint GetArrayLength(TValue arrayValue);

    /// <summary>
    /// May return null, so callers must check the result.
    /// </summary>
    [CanBeNull]
    TValue CallMethod(MethodInstantiation methodInstantiation,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution, TValue[] args);

    /// <summary>
    /// Follows the try pattern: returnValue, which may be null, is meaningful only when the method
    /// returns true.
    /// </summary>
    bool TryPerformSimplifiedInstanceCall(MethodInstantiation methodInstantiation, TValue thisArg,
      TValue[] args, bool virtualCall, [CanBeNull] out TValue returnValue);

    /// <summary>
    /// reinterpretAsType and substitution may both be null; BoxThis below takes the same optional
    /// pair.
    /// </summary>
    TValue Box(TValue value, [CanBeNull] IMetadataType reinterpretAsType,
      [CanBeNull] IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

    TValue BoxThis(TValue value, [CanBeNull] IMetadataType reinterpretAsType,
      [CanBeNull] IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

    TValue NormalizeReturnValue(IMetadataType returnType,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution, TValue returnValue);

    int GetLocalsCount();

    IMetadataType GetValueMetadataType(TValue value);

    /// <summary>
    /// Indices are params, so one index addresses a vector and several address a multidimensional
    /// array.
    /// </summary>
    TValue GetArrayElement(TValue arrayReference, params int[] indices);

    void SetArrayElement(TValue arrayReference, TValue newValue, params int[] indices);

    TValue Unbox(IMetadataType metadataType,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution, TValue value);

    void CopyTo(TValue source, TValue dest);

    void AssertTargetInvokeAllowed();

    ISet<IMetadataType> GetComInterfaces(TValue value);

    TValue GetTypeObject(
      IMetadataType metadataType,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

    TValue GetMethodInfo(
      MethodInstantiation method,
      [CanBeNull] IMetadataType genericType,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

    TValue GetFieldInfo(
      FieldSpecification field,
      [CanBeNull] IMetadataType genericType,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

    TValue GetMethodAddress(
      MethodInstantiation methodInstantiation,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution);

    TValue CreateDelegateValue(
      MethodInstantiation targetMethod,
      IDictionary<IMetadataGenericArgument, IMetadataType> substitution,
      IMetadataClassType delegateType,
      TValue targetObjectCanBeNull);

    /// <summary>
    /// Takes a concrete Dictionary for substitution, unlike the IDictionary used by every other
    /// member.
    /// </summary>
    uint SizeOf(IMetadataClassType metadataType, Dictionary<IMetadataGenericArgument, IMetadataType> substitution);

    bool CanBeTreatedAsAddress(TValue originValue);

    TValue GetUserObject(string name);

    /// <summary>
    /// IsByRef and DereferenceByRef together test for a by-reference value and follow it.
    /// </summary>
    TValue DereferenceByRef(TValue value);

    bool IsByRef(TValue value);
  }
}
