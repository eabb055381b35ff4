/*
 * Abstracts the questions overload resolution asks about types, methods and parameters, so one
 * resolution algorithm can work over any debugger's type model. It is generic over the type,
 * method, parameter and generic parameter representations. Each member answers one question:
 * identity, numeric kind, conversion, array, pointer, by-ref, nullable or constructed shape,
 * inheritance, or variance. The two Substitute methods take a ResolutionMethodInfo candidate and a
 * formal parameter type and return that type with class, or class and method, type arguments
 * filled in.
 */
using System.Collections.Generic;

namespace Mono.Debugging.Evaluation.OverloadResolution
{
  public interface IDebuggerEntityProperties<TType, TMethod, TParameter, TGenericParameter>
  {
    // Type resolution routines.
    ISet<TType> NewTypeSet();
    /// <summary>
    /// A second set factory whose membership test is set apart from NewTypeSet's by ignoring
    /// substitution.
    /// </summary>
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


    // Method resolution routines.
    bool IsGenericMethod(TMethod method);
    TParameter[] GetParameters(TMethod method);
    /// <summary>
    /// index picks a parameter of the method. The type is returned open, before any substitution.
    /// </summary>
    TType GetOpenParameterType(TMethod method, int index);
    TGenericParameter[] GetMethodGenericParameters(TMethod method);
    bool IsExplicitImplementation(TMethod method);
    TType GetDeclaringType(TMethod method);

    // Parameter routines.
    bool IsParams(TParameter parameter);
    bool IsOptional(TParameter parameter);
    string GetParameterName(TParameter parameter);
    TType GetParameterType(TParameter parameter);

    // Inference routines.
    TType SubstituteClassTypeParameters(ResolutionMethodInfo<TType, TMethod> candidate,
                                        TType formalParameterType);

    /// <summary>
    /// methodTypeArgs supplies the method's own type arguments, on top of the class arguments that
    /// SubstituteClassTypeParameters fills.
    /// </summary>
    TType SubstituteAllTypeParameters(ResolutionMethodInfo<TType, TMethod> candidate,
                                      TType formalParameterType,
                                      TType[] methodTypeArgs);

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

    /// <summary>
    /// Gives the index of a method type parameter within the given method, paired with
    /// IsMethodTypeParameter for the same type and method.
    /// </summary>
    uint GetMethodTypeParameterIndex(TType type, TMethod method);

    bool IsInterface(TType type);
    TType GetBaseType(TType type); // returns null if there's no base type
    ICollection<TType> GetInterfaces(TType type);
    TGenericParameter[] GetTypeGenericParameters(TType type);

    /// <summary>
    /// Variance is read per generic parameter, as returned by GetTypeGenericParameters or
    /// GetMethodGenericParameters.
    /// </summary>
    bool IsCovariant(TGenericParameter genericArgument);

    bool IsContravariant(TGenericParameter genericArgument);

    bool IsNumericConvertible(TType from, TType to);
  }
}
