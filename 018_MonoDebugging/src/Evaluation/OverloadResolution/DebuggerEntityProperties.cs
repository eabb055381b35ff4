/*
 * Defines the type and method queries that overload resolution needs, left abstract for each back
 * end to answer in its own type representation. From the back end's answers about which primitive
 * type a value is, it derives C#'s implicit numeric conversions in IsNumericConvertible.
 */
using System.Collections.Generic;

namespace Mono.Debugging.Evaluation.OverloadResolution
{
  /// <summary>
  /// The type and method queries of overload resolution, answered by a back end for its own representation of types;
  /// the implicit numeric conversions of C# are worked out here from the back end's answers which type is which.
  /// </summary>
  public abstract class DebuggerEntityProperties<TType, TMethod, TParameter, TGenericParameter> : IDebuggerEntityProperties<TType, TMethod, TParameter, TGenericParameter>
  {
    /// <summary>
    /// Type sets decide equality as the back end does; the resolution engine uses one as the
    /// visited set while walking base types and interfaces.
    /// </summary>
    public abstract ISet<TType> NewTypeSet();
    public abstract ISet<TType> NewTypeSetIgnoreSubstitution();
    public abstract bool Equals(TType t1, TType t2);
    public abstract bool TypeDefinitionEquals(TType t1, TType t2);
    public abstract string GetTypeName(TType type);
    /// <summary>
    /// The resolution engine relies on this both to check whether an argument is applicable and to
    /// rank candidates, so it should cover identity-free implicit conversions between distinct
    /// types.
    /// </summary>
    public abstract bool IsImplicitlyConvertibleTo(TType from, TType to);
    /// <summary>
    /// These primitive predicates feed IsNumericConvertible below and the engine's rule that a
    /// signed type beats an unsigned one.
    /// </summary>
    public abstract bool IsSByte(TType t);
    public abstract bool IsShort(TType t);
    public abstract bool IsInt(TType t);
    public abstract bool IsLong(TType t);
    public abstract bool IsByte(TType t);
    public abstract bool IsUShort(TType t);
    public abstract bool IsUInt(TType t);
    public abstract bool IsULong(TType t);
    public abstract bool IsFloat(TType t);
    public abstract bool IsDouble(TType t);
    public abstract bool IsDecimal(TType t);
    public abstract bool IsChar(TType t);
    public abstract bool IsGenericMethod(TMethod method);
    public abstract TParameter[] GetParameters(TMethod method);
    public abstract TType GetOpenParameterType(TMethod method, int index);
    public abstract TGenericParameter[] GetMethodGenericParameters(TMethod method);
    public abstract bool IsExplicitImplementation(TMethod method);
    public abstract TType GetDeclaringType(TMethod method);
    public abstract bool IsParams(TParameter parameter);
    public abstract bool IsOptional(TParameter parameter);
    public abstract string GetParameterName(TParameter parameter);
    public abstract TType GetParameterType(TParameter parameter);
    public abstract TType SubstituteClassTypeParameters(ResolutionMethodInfo<TType, TMethod> candidate, TType formalParameterType);
    public abstract TType SubstituteAllTypeParameters(ResolutionMethodInfo<TType, TMethod> candidate, TType formalParameterType, TType[] methodTypeArgs);
    public abstract bool IsArrayType(TType type);
    public abstract TType GetArrayElementType(TType arrayType);
    public abstract int GetArrayRank(TType arrayType);
    public abstract bool IsArrayGenericInterface(TType type);
    public abstract bool IsTypeParameter(TType type);
    public abstract bool IsMethodTypeParameter(TType type, TMethod method);
    public abstract bool IsPointerType(TType type);
    public abstract TType GetPointerElementType(TType pointerType);
    public abstract bool IsByRefType(TType type);
    public abstract TType GetByRefElementType(TType refType);
    public abstract bool IsConstructedType(TType type);
    public abstract TType[] GetConstructedTypeArguments(TType constructedType);
    public abstract bool IsNullable(TType type);
    public abstract TType GetUnderlyingNullableType(TType type);
    public abstract bool IsReferenceType(TType type);
    /// <summary>
    /// The engine uses the result directly as an index into its inferred-type array, so it must be
    /// below the method's generic parameter count.
    /// </summary>
    public abstract uint GetMethodTypeParameterIndex(TType type, TMethod method);
    public abstract bool IsInterface(TType type);
    public abstract TType GetBaseType(TType type);
    public abstract ICollection<TType> GetInterfaces(TType type);
    public abstract TGenericParameter[] GetTypeGenericParameters(TType type);
    public abstract bool IsCovariant(TGenericParameter genericArgument);
    public abstract bool IsContravariant(TGenericParameter genericArgument);

    /// <summary>
    /// The implicit numeric conversions of C#: an integer to any wider integer of a sign that can hold it and to
    /// float, double and decimal; char to ushort and wider; float to double.
    /// </summary>
    public bool IsNumericConvertible(TType from, TType to)
    {
      // The value is null when the source is not sbyte, byte, short, ushort, char, int or uint.
      // Otherwise it says whether the target is a wider integer that can hold every source value.
      // Char shares ushort's targets and may also go to ushort itself.
      var widerIntegers = IsSByte(from) ? IsShort(to) || IsInt(to) || IsLong(to)
        : IsByte(from) ? IsShort(to) || IsUShort(to) || IsInt(to) || IsUInt(to) || IsLong(to) || IsULong(to)
        : IsShort(from) ? IsInt(to) || IsLong(to)
        : IsUShort(from) || IsChar(from) ? IsInt(to) || IsUInt(to) || IsLong(to) || IsULong(to) || IsChar(from) && IsUShort(to)
        : IsInt(from) ? IsLong(to)
        : IsUInt(from) ? IsLong(to) || IsULong(to)
        : (bool?) null;
      // Any small integer also converts to float, double and decimal. For example, short to float
      // gives false from widerIntegers and then true from IsFloat(to), while int to uint gives
      // false throughout.
      if (widerIntegers != null)
        return widerIntegers.Value || IsLong(from) || IsFloat(to) || IsDouble(to) || IsDecimal(to);
      // Long and ulong have no wider integer type, so they convert only to floating-point types
      // and decimal.
      if (IsLong(from) || IsULong(from))
        return IsFloat(to) || IsDouble(to) || IsDecimal(to);
      // Float to double is the last case; double, decimal and non-numeric sources always end here
      // with false, except float.
      return IsFloat(from) && IsDouble(to);
    }
  }
}
