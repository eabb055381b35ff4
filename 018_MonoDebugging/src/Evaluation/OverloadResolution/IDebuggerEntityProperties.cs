/*
 * Declares the queries an overload resolver needs, kept abstract over how the debugger represents
 * types, methods, parameters and generic parameters. It covers type identity and implicit or
 * numeric convertibility, with one predicate per C# numeric type plus char. It also covers
 * parameter shape such as params and optional, and generic substitution. Array, pointer, by-ref,
 * nullable and constructed types are handled, along with base types, interfaces and variance.
 */
using System.Collections.Generic;

namespace Mono.Debugging.Evaluation.OverloadResolution
{
  public interface IDebuggerEntityProperties<TType, TMethod, TParameter, TGenericParameter>
  {
    ISet<TType> NewTypeSet();

    ISet<TType> NewTypeSetIgnoreSubstitution();

    bool Equals(TType t1, TType t2);

    bool TypeDefinitionEquals(TType t1, TType t2);

    string GetTypeName(TType type);

    bool IsImplicitlyConvertibleTo(TType from, TType to);

    bool IsSByte(TType t);

    bool IsShort(TType t);

    bool IsInt(TType t);

    bool IsLong(TType t);

    bool IsByte(TType t);

    bool IsUShort(TType t);

    bool IsUInt(TType t);

    bool IsULong(TType t);

    bool IsFloat(TType t);

    bool IsDouble(TType t);

    bool IsDecimal(TType t);

    bool IsChar(TType t);

    bool IsGenericMethod(TMethod method);

    TParameter[] GetParameters(TMethod method);

    /// <summary>
    /// Unlike GetParameterType, this works from the method and a parameter index and yields the
    /// open, unsubstituted type.
    /// </summary>
    TType GetOpenParameterType(TMethod method, int index);

    TGenericParameter[] GetMethodGenericParameters(TMethod method);

    bool IsExplicitImplementation(TMethod method);

    TType GetDeclaringType(TMethod method);


    bool IsParams(TParameter parameter);

    bool IsOptional(TParameter parameter);

    string GetParameterName(TParameter parameter);

    TType GetParameterType(TParameter parameter);

    /// <summary>
    /// SubstituteClassTypeParameters applies only the candidate's class type arguments;
    /// SubstituteAllTypeParameters also applies methodTypeArgs for the method's own type
    /// parameters.
    /// </summary>
    TType SubstituteClassTypeParameters(ResolutionMethodInfo<TType, TMethod> candidate, TType formalParameterType);

    TType SubstituteAllTypeParameters(ResolutionMethodInfo<TType, TMethod> candidate, TType formalParameterType,
      TType[] methodTypeArgs);

    // Types
    bool IsArrayType(TType type);

    TType GetArrayElementType(TType arrayType);

    int GetArrayRank(TType arrayType);

    bool IsArrayGenericInterface(TType type);

    bool IsTypeParameter(TType type);

    bool IsMethodTypeParameter(TType type, TMethod method);

    bool IsPointerType(TType type);

    TType GetPointerElementType(TType pointerType);

    bool IsByRefType(TType type);

    TType GetByRefElementType(TType refType);

    bool IsConstructedType(TType type);

    TType[] GetConstructedTypeArguments(TType constructedType);

    bool IsNullable(TType type);

    TType GetUnderlyingNullableType(TType type);

    bool IsReferenceType(TType type);

    uint GetMethodTypeParameterIndex(TType type, TMethod method);

    bool IsInterface(TType type);

    TType GetBaseType(TType type);

    ICollection<TType> GetInterfaces(TType type);

    TGenericParameter[] GetTypeGenericParameters(TType type);

    /// <summary>
    /// The variance queries take generic parameters, not types.
    /// </summary>
    bool IsCovariant(TGenericParameter genericArgument);

    bool IsContravariant(TGenericParameter genericArgument);

    bool IsNumericConvertible(TType from, TType to);
  }
}
