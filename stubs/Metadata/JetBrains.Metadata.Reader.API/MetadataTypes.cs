// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API): the kinds of metadata types - classes
// with their generic arguments, arrays, pointers, by-refs and generic parameter references.
using System.Linq;
using JetBrains.Metadata.Utils;

namespace JetBrains.Metadata.Reader.API
{
  public sealed class MetadataClassType : IMetadataClassType
  {
    public MetadataClassType(IMetadataTypeInfo type, IMetadataType[] arguments)
    {
      Type = type;
      Arguments = arguments ?? new IMetadataType[0];
    }

    public IMetadataTypeInfo Type { get; }
    public IMetadataType[] Arguments { get; }
    public bool IsResolved => Type != null;

    public string FullName => Arguments.Length == 0
      ? Type.FullyQualifiedName
      : Type.FullyQualifiedName + "[" + string.Join(",", Arguments.Select(x => x.FullName)) + "]";

    public override bool Equals(object obj) => obj is IMetadataType other && this.IsEqualTo(other);
    public override int GetHashCode() => Type.FullyQualifiedName.GetHashCode();
    public override string ToString() => FullName;
  }

  public sealed class MetadataArrayType : IMetadataArrayType
  {
    public MetadataArrayType(IMetadataType elementType, uint rank, bool isVector, IMetadataTypeInfo arrayTypeInfo = null,
      int[] sizes = null, int[] lowerBounds = null)
    {
      Sizes = sizes ?? new int[0];
      LBounds = lowerBounds ?? new int[0];
      ElementType = elementType;
      Rank = rank;
      IsVector = isVector;
      ArrayTypeInfo = arrayTypeInfo ?? (elementType as MetadataArrayType)?.ArrayTypeInfo ?? FindArrayTypeInfo(elementType);
    }

    public IMetadataType ElementType { get; }
    public uint Rank { get; }
    public bool IsVector { get; }
    public int[] Sizes { get; }
    public int[] LBounds { get; }

    /// <summary>System.Array of the core library the element type comes from; null where it is not known.</summary>
    public IMetadataTypeInfo ArrayTypeInfo { get; }

    public string FullName => ElementType.FullName + (IsVector ? "[]" : "[" + new string(',', (int) Rank - 1) + "]");

    private static IMetadataTypeInfo FindArrayTypeInfo(IMetadataType elementType) =>
      (elementType as IMetadataClassType)?.Type.Assembly is MetadataAssembly assembly ? assembly.Loader.GetWellKnownType(API.ElementType.Array) : null;

    public override bool Equals(object obj) => obj is IMetadataType other && this.IsEqualTo(other);
    public override int GetHashCode() => ElementType.GetHashCode() ^ (int) Rank;
    public override string ToString() => FullName;
  }

  public sealed class MetadataPointerType : IMetadataPointerType
  {
    public MetadataPointerType(IMetadataType type)
    {
      Type = type;
    }

    public IMetadataType Type { get; }
    public string FullName => Type.FullName + "*";
    public override bool Equals(object obj) => obj is IMetadataType other && this.IsEqualTo(other);
    public override int GetHashCode() => Type.GetHashCode() ^ 0x2A;
    public override string ToString() => FullName;
  }

  public sealed class MetadataReferenceType : IMetadataReferenceType
  {
    public MetadataReferenceType(IMetadataType type)
    {
      Type = type;
    }

    public IMetadataType Type { get; }
    public string FullName => Type.FullName + "&";
    public override bool Equals(object obj) => obj is IMetadataType other && this.IsEqualTo(other);
    public override int GetHashCode() => Type.GetHashCode() ^ 0x26;
    public override string ToString() => FullName;
  }

  public sealed class MetadataFunctionPointerType : IMetadataFunctionPointerType
  {
    public MetadataFunctionPointerType(MethodSignature signature)
    {
      Signature = signature;
    }

    public MethodSignature Signature { get; }
    public MethodSignature MethodSignature => Signature;
    public string FullName => "method " + Signature;
    public override string ToString() => FullName;
  }

  public sealed class MetadataGenericArgumentReferenceType : IMetadataGenericArgumentReferenceType
  {
    public MetadataGenericArgumentReferenceType(IMetadataGenericArgument argument)
    {
      Argument = argument;
    }

    public IMetadataGenericArgument Argument { get; }
    public string FullName => Argument.Name;
    public override bool Equals(object obj) => obj is IMetadataGenericArgumentReferenceType other && ReferenceEquals(other.Argument, Argument);
    public override int GetHashCode() => Argument.GetHashCode();
    public override string ToString() => FullName;
  }

  /// <summary>A generic parameter of a type or method; one instance per parameter, so it can key a substitution.</summary>
  public sealed class MetadataGenericArgument : IMetadataGenericArgument
  {
    private readonly System.Reflection.GenericParameterAttributes myAttributes;

    public MetadataGenericArgument(string name, uint index, IMetadataTypeInfo typeOwner, IMetadataMethod methodOwner,
      System.Reflection.GenericParameterAttributes attributes = System.Reflection.GenericParameterAttributes.None)
    {
      myAttributes = attributes;
      Name = name;
      Index = index;
      TypeOwner = typeOwner;
      MethodOwner = methodOwner;
    }

    public string Name { get; }
    public uint Index { get; }
    public GenericArgumentKind Kind => MethodOwner != null ? GenericArgumentKind.Method : GenericArgumentKind.Type;
    public IMetadataTypeInfo TypeOwner { get; }
    public IMetadataMethod MethodOwner { get; }
    public bool IsCovariant => (myAttributes & System.Reflection.GenericParameterAttributes.Covariant) != 0;
    public bool IsContravariant => (myAttributes & System.Reflection.GenericParameterAttributes.Contravariant) != 0;
    public bool HasClassConstraint => (myAttributes & System.Reflection.GenericParameterAttributes.ReferenceTypeConstraint) != 0;
    public override string ToString() => Name;
  }
}
