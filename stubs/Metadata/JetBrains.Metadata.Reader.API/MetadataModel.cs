// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API): the model of assemblies, types, members
// and signatures that the debugger reads. MetadataLoader fills it from real assemblies.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.IL;
using JetBrains.Metadata.Utils;
using JetBrains.Util;

namespace JetBrains.Metadata.Reader.API
{
  public interface IMetadataAssembly : IDisposable
  {
    Guid Mvid { get; }
    AssemblyNameInfo AssemblyName { get; }
    FileSystemPath Location { get; }
    IMetadataAssemblyInternals Internals { get; }
    AssemblyNameInfo[] ReferencedAssembliesNames { get; }
    IMetadataTypeInfo[] GetTypes();
    IMetadataTypeInfo GetTypeInfoFromQualifiedName(string qualifiedName, bool searchReferencedAssemblies);

    /// <summary>The top-level type of this assembly with the namespace-qualified name, or null.</summary>
    IMetadataTypeInfo GetTypeFromQualifiedName(string qualifiedName, bool ignoreCase);
  }

  /// <summary>A reference of an assembly's manifest to another assembly.</summary>
  public class AssemblyReference
  {
    public AssemblyReference(AssemblyNameInfo assemblyName)
    {
      AssemblyName = assemblyName;
    }

    public AssemblyNameInfo AssemblyName { get; }
  }

  public interface IMetadataAssemblyInternals
  {
    /// <summary>The assemblies the manifest references.</summary>
    AssemblyReference[] ReferencedAssemblies { get; }
    Guid Mvid { get; }
    AssemblyNameInfo AssemblyName { get; }
    FileSystemPath Location { get; }
    IMetadataTypeInfo[] GetTypes();
    IMetadataType GetTypeFromToken(MetadataToken token);
    IMetadataTypeInfo GetTypeInfoFromToken(MetadataToken token);
    IMetadataType GetTypeFromQualifiedName(string qualifiedName, bool searchReferencedAssemblies);
    MethodSpecification GetMethodFromToken(MetadataToken token);
  }

  public interface IMetadataTypeInfo
  {
    /// <summary>Namespace, outer types joined by '+' and the type's name with its generic arity suffix.</summary>
    string FullyQualifiedName { get; }
    string AssemblyQualifiedName { get; }
    string Name { get; }
    string NamespaceName { get; }
    MetadataToken Token { get; }
    IMetadataAssembly Assembly { get; }
    AssemblyNameInfo DeclaringAssemblyName { get; }
    IMetadataTypeInfo DeclaringType { get; }
    IMetadataClassType Base { get; }
    IMetadataClassType[] Interfaces { get; }
    IMetadataGenericArgument[] GenericParameters { get; }
    bool IsAbstract { get; }
    bool IsSealed { get; }
    bool IsInterface { get; }
    bool IsNested { get; }
    bool IsPublic { get; }
    IMetadataMethod[] GetMethods();
    IMetadataField[] GetFields();
    IMetadataTypeInfo[] GetNestedTypes();
  }

  public interface IMetadataType
  {
    string FullName { get; }
  }

  public interface IMetadataClassType : IMetadataType
  {
    IMetadataTypeInfo Type { get; }
    IMetadataType[] Arguments { get; }

    /// <summary>False for a reference to a type that no loaded or findable assembly defines.</summary>
    bool IsResolved { get; }
  }

  public interface IMetadataArrayType : IMetadataType
  {
    IMetadataType ElementType { get; }
    uint Rank { get; }
    bool IsVector { get; }

    /// <summary>The sizes and the lower bounds the array shape gives, per dimension; empty for a vector.</summary>
    int[] Sizes { get; }
    int[] LBounds { get; }
  }

  /// <summary>The type info of an array type.</summary>
  public interface IMetadataArrayTypeInfo : IMetadataTypeInfo
  {
    IMetadataArrayType ArrayType { get; }
  }

  public interface IMetadataPointerType : IMetadataType
  {
    IMetadataType Type { get; }
  }

  public interface IMetadataReferenceType : IMetadataType
  {
    IMetadataType Type { get; }
  }

  public interface IMetadataFunctionPointerType : IMetadataType
  {
    MethodSignature Signature { get; }
    MethodSignature MethodSignature { get; }
  }

  public interface IMetadataGenericArgumentReferenceType : IMetadataType
  {
    IMetadataGenericArgument Argument { get; }
  }

  public enum GenericArgumentKind
  {
    Type,
    Method,
  }

  public interface IMetadataGenericArgument
  {
    string Name { get; }
    uint Index { get; }
    GenericArgumentKind Kind { get; }
    IMetadataTypeInfo TypeOwner { get; }
    bool IsCovariant { get; }
    bool IsContravariant { get; }
    bool HasClassConstraint { get; }
  }

  public interface IMetadataParameter
  {
    string Name { get; }
    IMetadataType Type { get; }
    bool IsParamArray { get; }
    bool HasDefaultValue { get; }
    object GetDefaultValue();
  }

  public interface IMetadataReturnValue
  {
    IMetadataType Type { get; }
  }

  public interface IMetadataMethod : IMetadataTypeMember
  {
    string Name { get; }
    MetadataToken Token { get; }
    IMetadataTypeInfo DeclaringType { get; }
    MethodSignature Signature { get; }
    IMetadataParameter[] Parameters { get; }
    IMetadataReturnValue ReturnValue { get; }
    IMetadataGenericArgument[] GenericArguments { get; }
    bool IsStatic { get; }
    bool IsVirtual { get; }
    bool IsAbstract { get; }
    bool IsNewSlot { get; }
    bool IsSpecialName { get; }
    bool IsRuntimeSpecialName { get; }
    bool IsPublic { get; }
    bool IsFamily { get; }
    bool IsFamilyOrAssembly { get; }
    bool IsFamilyAndAssembly { get; }

    /// <summary>The interface methods this method implements explicitly (MethodImpl rows of its type).</summary>
    MethodSpecification[] ImplementedMethods { get; }

    IMetadataCustomAttribute[] CustomAttributes { get; }

    /// <summary>The attribute types of <see cref="CustomAttributes"/>, in the same order.</summary>
    MetadataTypeName[] CustomAttributesTypeNames { get; }
  }

  /// <summary>A method the runtime gives array types (Get, Set, Address, constructors).</summary>
  public interface IMetadataArrayMethod : IMetadataMethod
  {
    IMetadataArrayType ArrayType { get; }
  }

  public interface IMetadataField : IMetadataTypeMember
  {
    string Name { get; }
    MetadataToken Token { get; }
    IMetadataType Type { get; }
    IMetadataTypeInfo DeclaringType { get; }
    bool IsStatic { get; }
    bool IsLiteral { get; }
    bool IsPrivate { get; }
  }

  public interface IMetadataLocalVariable
  {
    int Index { get; }
    IMetadataType Type { get; }
  }

  public interface IMethodBody
  {
    IMetadataMethod Method { get; }
    int MaxStack { get; }
    IMetadataLocalVariable[] LocalVariables { get; }
    Instruction[] Instructions { get; }
  }

  public sealed class MethodSignature : IEquatable<MethodSignature>
  {
    public MethodSignature(IMetadataType returnType, IMetadataType[] parameterTypes, bool hasThis, int genericParameterCount,
      bool isVararg = false, IMetadataType[] varargParameterTypes = null)
    {
      IsVararg = isVararg;
      VarargParameterTypes = varargParameterTypes ?? new IMetadataType[0];
      ReturnType = returnType;
      ParameterTypes = parameterTypes;
      HasThis = hasThis;
      GenericParameterCount = genericParameterCount;
    }

    public IMetadataType ReturnType { get; }
    public IMetadataType[] ParameterTypes { get; }
    public bool HasThis { get; }
    public int GenericParameterCount { get; }
    public int MethodGenericArgumentsCount => GenericParameterCount;
    public int ParamCount => ParameterTypes.Length;

    /// <summary>A varargs signature; the types after the sentinel (of a call site) are the vararg parameters.</summary>
    public bool IsVararg { get; }
    public IMetadataType[] VarargParameterTypes { get; }

    public MethodSignature SubstituteGenericArguments(IDictionary<IMetadataGenericArgument, IMetadataType> substitution) =>
      substitution == null || substitution.Count == 0
        ? this
        : new MethodSignature(ReturnType.SubstituteGenericArguments(substitution),
          ParameterTypes.Select(x => x.SubstituteGenericArguments(substitution)).ToArray(), HasThis, GenericParameterCount);

    public MethodSignature SubstituteGenericArguments(IMetadataClassType owner) => SubstituteGenericArguments(owner.GetSubstitution());

    public bool Equals(MethodSignature other) =>
      other != null && HasThis == other.HasThis && GenericParameterCount == other.GenericParameterCount &&
      ReturnType.IsEqualTo(other.ReturnType) && ParameterTypes.Length == other.ParameterTypes.Length &&
      ParameterTypes.Zip(other.ParameterTypes, (x, y) => x.IsEqualTo(y)).All(x => x);

    public override bool Equals(object obj) => Equals(obj as MethodSignature);
    public override int GetHashCode() => ParameterTypes.Length ^ (HasThis ? 0x100 : 0);
    public override string ToString() => $"{ReturnType.FullName} ({string.Join(", ", ParameterTypes.Select(x => x.FullName))})";
  }

  /// <summary>A method together with the (possibly generic) type it is called on.</summary>
  public sealed class MethodSpecification
  {
    public MethodSpecification(IMetadataMethod method) : this(method, (IMetadataType[]) null)
    {
    }

    public MethodSpecification(IMetadataMethod method, IMetadataType[] varargParameters)
      : this(method, method.DeclaringType?.AsOpenClassType(), varargParameters)
    {
    }

    public MethodSpecification(IMetadataMethod method, IMetadataClassType ownerType, IMetadataType[] varargParameters = null)
    {
      Method = method;
      OwnerType = ownerType;
      VarargParameters = varargParameters ?? EmptyArray<IMetadataType>.Instance;
    }

    public IMetadataMethod Method { get; }
    public IMetadataClassType OwnerType { get; }
    public IMetadataType[] VarargParameters { get; }
    public override string ToString() => $"{OwnerType?.FullName}::{Method.Name}";
  }

  /// <summary>A method specification with the arguments of the method's own generic parameters.</summary>
  public sealed class MethodInstantiation
  {
    public MethodInstantiation(MethodSpecification methodSpecification) : this(methodSpecification, null)
    {
    }

    public MethodInstantiation(MethodSpecification methodSpecification, IMetadataType[] genericArguments)
    {
      MethodSpecification = methodSpecification;
      GenericArguments = genericArguments ?? EmptyArray<IMetadataType>.Instance;
    }

    public MethodSpecification MethodSpecification { get; }
    public IMetadataType[] GenericArguments { get; }
    public override string ToString() => MethodSpecification.ToString();
  }

  public sealed class FieldSpecification
  {
    public FieldSpecification(IMetadataField field, IMetadataClassType ownerType)
    {
      Field = field;
      OwnerType = ownerType;
    }

    public IMetadataField Field { get; }
    public IMetadataClassType OwnerType { get; }
    public override string ToString() => $"{OwnerType?.FullName}::{Field.Name}";
  }

  /// <summary>The type of no value: an import without a target type, a missing type.</summary>
  public sealed class NullType : IMetadataType
  {
    public static readonly NullType Instance = new NullType();

    private NullType()
    {
    }

    public string FullName => "<null>";
    public override string ToString() => FullName;
  }
}
