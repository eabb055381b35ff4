/*
 * Supplies overload resolution for the Cor debugger, working on the metadata type model.
 * CorOverloadResolutionEngine only hands its entity-properties argument to the shared base engine.
 * CorDebuggerEntityProperties answers that engine's questions about metadata types, methods,
 * parameters and generic arguments, mostly by delegating to MetadataHelpers, MetadataUtil or the
 * metadata interfaces, and by testing for a concrete metadata interface before casting. Type
 * identity comes in two strengths: full comparison through MetadataTypeComparer, and a looser one
 * that compares class types only by their Type member. Generic substitution applies the owner's
 * class type arguments first and the method's type arguments second.
 */
using System.Collections.Generic;
using Mono.Debugging.Autofac;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.OverloadResolution;
using Mono.Debugging.Utils;
using JetBrains.Annotations;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using JetBrains.Util;

namespace Mono.Debugging.Win32.OverloadResolution
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorOverloadResolutionEngine : OverloadResolutionEngine<IMetadataType, IMetadataMethod, IMetadataParameter, IMetadataGenericArgument>
  {
    public CorOverloadResolutionEngine(IDebuggerEntityProperties<IMetadataType, IMetadataMethod, IMetadataParameter, IMetadataGenericArgument> props)
      : base(props)
    {
    }
  }
  
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorDebuggerEntityProperties : DebuggerEntityProperties<IMetadataType, IMetadataMethod, IMetadataParameter, IMetadataGenericArgument>
  {
    /// <summary>
    /// Compares two class types only by their Type members and leaves their Arguments out. Any pair
    /// where either side is not a class type falls back to the full MetadataTypeComparer.
    /// </summary>
    private class MetadataTypeComparerIgnoreSubstitution : IEqualityComparer<IMetadataType>
    {
      public static readonly MetadataTypeComparerIgnoreSubstitution Instance = new MetadataTypeComparerIgnoreSubstitution();

      public bool Equals(IMetadataType x, IMetadataType y)
      {
        var classX = x as IMetadataClassType;
        var classY = y as IMetadataClassType;
        if (classX == null || classY == null) return MetadataTypeComparer.Instance.Equals(x, y);
        return Equals(classX.Type, classY.Type);
      }

      /// <summary>
      /// Hashes a class type by its Type member so the hash agrees with Equals: class types that
      /// compare equal here must land in the same bucket, and hashing the whole type could split
      /// them.
      /// </summary>
      public int GetHashCode(IMetadataType obj)
      {
        if (obj is IMetadataClassType) return ((IMetadataClassType)obj).Type.GetHashCode();
        return MetadataTypeComparer.Instance.GetHashCode(obj);
      }
    }

    /// <summary>
    /// Uses full comparison through MetadataTypeComparer. NewTypeSetIgnoreSubstitution below
    /// instead collapses class types that share a Type member into one entry.
    /// </summary>
    public override ISet<IMetadataType> NewTypeSet()
    {
      return new HashSet<IMetadataType>(MetadataTypeComparer.Instance);
    }
    
    public override ISet<IMetadataType> NewTypeSetIgnoreSubstitution()
    {
      return new HashSet<IMetadataType>(MetadataTypeComparerIgnoreSubstitution.Instance);
    }

    public override bool Equals(IMetadataType t1, IMetadataType t2)
    {
      return MetadataTypeComparer.Instance.Equals(t1, t2);
    }

    /// <summary>
    /// Class types count as definition-equal when their Type members match. Any other kind of type
    /// falls back to full comparison.
    /// </summary>
    public override bool TypeDefinitionEquals(IMetadataType t1, IMetadataType t2)
    {
      return MetadataTypeComparerIgnoreSubstitution.Instance.Equals(t1, t2);
    }

    public override string GetTypeName(IMetadataType type)
    {
      return MetadataUtil.FormatTypeNameClrStyle(type);
    }

    public override bool IsImplicitlyConvertibleTo(IMetadataType from, IMetadataType to)
    {
      return MetadataUtil.IsImplicitlyConvertibleTo(from, to, true);
    }

    public override bool IsSByte(IMetadataType t)
    {
      return MetadataHelpers.IsSByte(t);
    }

    public override bool IsShort(IMetadataType t)
    {
      return MetadataHelpers.IsShort(t);
    }

    public override bool IsInt(IMetadataType t)
    {
      return MetadataHelpers.IsInt(t);
    }

    public override bool IsLong(IMetadataType t)
    {
      return MetadataHelpers.IsLong(t);
    }

    public override bool IsByte(IMetadataType t)
    {
      return MetadataHelpers.IsByte(t);
    }

    public override bool IsUShort(IMetadataType t)
    {
      return MetadataHelpers.IsUShort(t);
    }

    public override bool IsUInt(IMetadataType t)
    {
      return MetadataHelpers.IsUInt(t);
    }

    public override bool IsULong(IMetadataType t)
    {
      return MetadataHelpers.IsULong(t);
    }

    public override bool IsFloat(IMetadataType t)
    {
      return MetadataHelpers.IsFloat(t);
    }

    public override bool IsDouble(IMetadataType t)
    {
      return MetadataHelpers.IsDouble(t);
    }

    public override bool IsDecimal(IMetadataType t)
    {
      return MetadataHelpers.IsDecimal(t);
    }

    public override bool IsChar(IMetadataType t)
    {
      return MetadataHelpers.IsChar(t);
    }

    public override bool IsGenericMethod(IMetadataMethod method)
    {
      return MetadataUtil.IsGeneric(method);
    }

    public override IMetadataParameter[] GetParameters(IMetadataMethod method)
    {
      return method.Parameters;
    }

    public override IMetadataGenericArgument[] GetMethodGenericParameters(IMetadataMethod method)
    {
      return method.GenericArguments;
    }

    /// <summary>
    /// Converts the declaring type with ToClassType so that queries below which test for
    /// IMetadataClassType, such as IsInterface or GetInterfaces, can recognise it.
    /// </summary>
    public override IMetadataType GetDeclaringType(IMetadataMethod method)
    {
      return method.DeclaringType.ToClassType();
    }

    public override bool IsParams(IMetadataParameter parameter)
    {
      return parameter.IsParamArray;
    }

    public override IMetadataType GetParameterType(IMetadataParameter parameter)
    {
      return parameter.Type;
    }

    /// <summary>
    /// Reads the parameter type straight from the method's declaration, before any substitution.
    /// The index must fall within Parameters, or the array access throws.
    /// </summary>
    public override IMetadataType GetOpenParameterType(IMetadataMethod method, int index)
    {
      return method.Parameters[index].Type;
    }

    /// <summary>
    /// Replaces class-level type parameters in the formal type using the candidate's owner type.
    /// When the owner is not a class type, the formal type comes back unchanged.
    /// </summary>
    public override IMetadataType SubstituteClassTypeParameters(ResolutionMethodInfo<IMetadataType, IMetadataMethod> candidate, IMetadataType formalParameterType)
    {
      if (candidate.OwnerType is IMetadataClassType)
        return formalParameterType.SubstituteGenericArguments((IMetadataClassType) candidate.OwnerType);
      return formalParameterType;
    }

    /// <summary>
    /// First substitutes class type parameters, then maps each generic argument of the candidate
    /// method to the entry at the same position in methodTypeArgs. Example: for M&lt;T&gt;(T x)
    /// with methodTypeArgs [int], T maps to int, so the formal type T becomes int. An empty
    /// methodTypeArgs skips the method step. Otherwise methodTypeArgs needs at least as many
    /// entries as the method has generic arguments, or the loop reads past its end.
    /// </summary>
    public override IMetadataType SubstituteAllTypeParameters(ResolutionMethodInfo<IMetadataType, IMetadataMethod> candidate, IMetadataType formalParameterType, IMetadataType[] methodTypeArgs)
    {
      formalParameterType = SubstituteClassTypeParameters(candidate, formalParameterType);
      if (methodTypeArgs.Length == 0) return formalParameterType;

      var gargs = candidate.Method.GenericArguments;
      var map = new Dictionary<IMetadataGenericArgument, IMetadataType>(candidate.Method.GenericArguments.Length);
      for (int i = 0; i < gargs.Length; ++i)
      {
        map[gargs[i]] = methodTypeArgs[i];
      }

      return formalParameterType.SubstituteGenericArguments(map);
    }

    public override bool IsArrayType(IMetadataType type)
    {
      return type is IMetadataArrayType;
    }

    public override IMetadataType GetArrayElementType(IMetadataType arrayType)
    {
      return ((IMetadataArrayType)arrayType).ElementType;
    }

    /// <summary>
    /// Converts Rank with an explicit int cast. The caller must check IsArrayType first, because
    /// the interface cast throws for any other type.
    /// </summary>
    public override int GetArrayRank(IMetadataType arrayType)
    {
      return (int)((IMetadataArrayType)arrayType).Rank;
    }

    public override bool IsOptional(IMetadataParameter parameter)
    {
      return parameter.HasDefaultValue;
    }

    public override string GetParameterName(IMetadataParameter parameter)
    {
      return parameter.Name;
    }

    /// <summary>
    /// A method counts as an explicit implementation whenever ImplementedMethods is non-empty; no
    /// other property is checked.
    /// </summary>
    public override bool IsExplicitImplementation(IMetadataMethod method)
    {
      return method.ImplementedMethods.Length > 0;
    }

    public override bool IsTypeParameter(IMetadataType type)
    {
      return type is IMetadataGenericArgumentReferenceType;
    }

    /// <summary>
    /// Only the Kind of the referenced generic argument is tested and the method argument is not
    /// consulted, so any method-level type parameter qualifies, whichever method declares it.
    /// </summary>
    public override bool IsMethodTypeParameter(IMetadataType type, IMetadataMethod method)
    {
      var argumentReferenceType = type as IMetadataGenericArgumentReferenceType;
      return argumentReferenceType != null && argumentReferenceType.Argument.Kind == GenericArgumentKind.Method;
    }

    /// <summary>
    /// Assumes type is a generic argument reference, which IsMethodTypeParameter can confirm first,
    /// and returns that argument's Index.
    /// </summary>
    public override uint GetMethodTypeParameterIndex(IMetadataType type, IMetadataMethod method)
    {
      return ((IMetadataGenericArgumentReferenceType)type).Argument.Index;
    }

    public override bool IsInterface(IMetadataType type)
    {
      var classType = type as IMetadataClassType;
      return classType != null && classType.IsInterface();
    }

    public override IMetadataType GetBaseType(IMetadataType type)
    {
      return type.GetBaseType();
    }

    /// <summary>
    /// Types that are not class types, such as arrays or pointers, yield a shared empty set rather
    /// than null, so callers can enumerate the result without a check.
    /// </summary>
    public override ICollection<IMetadataType> GetInterfaces(IMetadataType type)
    {
      var classType = type as IMetadataClassType;
      if (classType == null) return EmptySet<IMetadataType>.InstanceSet;
      return classType.GetInterfaces();
    }

    /// <summary>
    /// The cast is unchecked and valid only for class types. The generic parameters come from the
    /// Type member, not from the constructed Arguments.
    /// </summary>
    public override IMetadataGenericArgument[] GetTypeGenericParameters(IMetadataType type)
    {
      return ((IMetadataClassType)type).Type.GenericParameters;
    }

    public override bool IsCovariant(IMetadataGenericArgument genericArgument)
    {
      return genericArgument.IsCovariant;
    }

    public override bool IsContravariant(IMetadataGenericArgument genericArgument)
    {
      return genericArgument.IsContravariant;
    }

    public override bool IsPointerType(IMetadataType type)
    {
      return type is IMetadataPointerType;
    }

    public override IMetadataType GetPointerElementType(IMetadataType pointerType)
    {
      return ((IMetadataPointerType)pointerType).Type;
    }

    public override bool IsByRefType(IMetadataType type)
    {
      return type is IMetadataReferenceType;
    }

    public override IMetadataType GetByRefElementType(IMetadataType refType)
    {
      return ((IMetadataReferenceType)refType).Type;
    }

    public override bool IsConstructedType(IMetadataType type)
    {
      return type is IMetadataClassType;
    }

    public override IMetadataType[] GetConstructedTypeArguments(IMetadataType constructedType)
    {
      return ((IMetadataClassType)constructedType).Arguments;
    }

    /// <summary>
    /// Matches the generic collection interfaces by exact fully-qualified name, backtick arity
    /// included. Non-class types, class types without arguments and types without type info all
    /// return false. For example, IEnumerable&lt;int&gt; matches
    /// "System.Collections.Generic.IEnumerable`1", while the non-generic IEnumerable is rejected at
    /// the argument-count check.
    /// </summary>
    public override bool IsArrayGenericInterface(IMetadataType type)
    {
      var classType = type as IMetadataClassType;
      if (classType == null) return false;

      if (classType.Arguments.Length == 0) return false;

      var typeInfo = MetadataUtil.GetTypeInfoForMetadataType(type);
      if (typeInfo == null) return false;

      var classAsTypeNameAsString = typeInfo.FullyQualifiedName;
      return classAsTypeNameAsString == "System.Collections.Generic.IList`1" ||
             classAsTypeNameAsString == "System.Collections.Generic.ICollection`1" ||
             classAsTypeNameAsString == "System.Collections.Generic.IEnumerable`1" ||
             classAsTypeNameAsString == "System.Collections.Generic.IReadOnlyList`1" ||
             classAsTypeNameAsString == "System.Collections.Generic.IReadOnlyCollection`1";
    }

    public override bool IsNullable(IMetadataType type)
    {
      return MetadataHelpers.IsNullable(type);
    }

    public override IMetadataType GetUnderlyingNullableType(IMetadataType type)
    {
      return MetadataHelpers.GetUnderlyingNullableType(type);
    }

    /// <summary>
    /// A generic argument reference is a reference type only when it carries a class constraint, so
    /// an unconstrained T does not count. A class type counts unless its Type is a value type.
    /// Arrays, pointers and by-ref types fall through and return false.
    /// </summary>
    public override bool IsReferenceType(IMetadataType type)
    {
      var dvType = type as IMetadataGenericArgumentReferenceType;
      if (dvType != null) return dvType.Argument.HasClassConstraint;
      var classType = type as IMetadataClassType;
      return classType != null && !MetadataHelpers.IsValueType(classType.Type);
    }
  }
  
  /// <summary>
  /// Describes one call argument for overload resolution: its metadata type, an optional by-ref
  /// flag and an optional name, all passed unchanged to the base.
  /// </summary>
  internal class CorResolutionArgumentInfo : ResolutionArgumentInfo<IMetadataType>
  {
    public CorResolutionArgumentInfo(IMetadataType type, bool isByRef = false, string name = null) : base(type, isByRef, name)
    {
    }

  }
}
