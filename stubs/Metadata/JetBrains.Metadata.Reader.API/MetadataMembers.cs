// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API): types, methods and fields of an
// assembly read through System.Reflection.Metadata; each is read once and cached by its assembly.
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Utils;

namespace JetBrains.Metadata.Reader.API
{
  /// <summary>A type definition; it is also the class type naming the definition itself (its generic parameters as its
  /// arguments), so a type found by name may be used as a type.</summary>
  internal sealed class TypeInfo : IMetadataTypeInfo, IMetadataClassType
  {
    private readonly MetadataAssembly myAssembly;
    private readonly TypeDefinition myDefinition;
    private IMetadataGenericArgument[] myGenericParameters;
    private IMetadataClassType myBase;
    private bool myBaseRead;
    private IMetadataClassType[] myInterfaces;

    public TypeInfo(MetadataAssembly assembly, TypeDefinitionHandle handle)
    {
      myAssembly = assembly;
      myDefinition = assembly.Reader.GetTypeDefinition(handle);
      Token = new MetadataToken((uint) MetadataTokens.GetToken(handle));
      Name = assembly.Reader.GetString(myDefinition.Name);
      NamespaceName = assembly.Reader.GetString(myDefinition.Namespace);
      var declaring = myDefinition.GetDeclaringType();
      DeclaringType = declaring.IsNil ? null : assembly.GetTypeInfo(declaring);
      FullyQualifiedName = DeclaringType != null ? DeclaringType.FullyQualifiedName + "+" + Name : NamespaceName.Length == 0 ? Name : NamespaceName + "." + Name;
    }

    public string FullyQualifiedName { get; }
    IMetadataTypeInfo IMetadataClassType.Type => this;
    IMetadataType[] IMetadataClassType.Arguments => GenericParameters.Select(x => (IMetadataType) new MetadataGenericArgumentReferenceType(x)).ToArray();
    bool IMetadataClassType.IsResolved => true;
    string IMetadataType.FullName => FullyQualifiedName;
    public string AssemblyQualifiedName => FullyQualifiedName + ", " + myAssembly.AssemblyName.FullName;
    public string Name { get; }
    public string NamespaceName { get; }
    public MetadataToken Token { get; }
    public IMetadataAssembly Assembly => myAssembly;
    public AssemblyNameInfo DeclaringAssemblyName => myAssembly.AssemblyName;
    public IMetadataTypeInfo DeclaringType { get; }
    public bool IsAbstract => (myDefinition.Attributes & TypeAttributes.Abstract) != 0;
    public bool IsSealed => (myDefinition.Attributes & TypeAttributes.Sealed) != 0;
    public bool IsInterface => (myDefinition.Attributes & TypeAttributes.Interface) != 0;
    public bool IsNested => DeclaringType != null;
    public bool IsPublic => (myDefinition.Attributes & TypeAttributes.VisibilityMask) == TypeAttributes.Public || (myDefinition.Attributes & TypeAttributes.VisibilityMask) == TypeAttributes.NestedPublic;

    internal GenericContext Context => new GenericContext(GenericParameters, null);

    public IMetadataGenericArgument[] GenericParameters =>
      myGenericParameters ?? (myGenericParameters = myDefinition.GetGenericParameters().Select(myAssembly.Reader.GetGenericParameter)
        .Select(x => (IMetadataGenericArgument) new MetadataGenericArgument(myAssembly.Reader.GetString(x.Name), (uint) x.Index, this, null, x.Attributes)).ToArray());

    public IMetadataClassType Base
    {
      get
      {
        if (myBaseRead) return myBase;
        myBase = myDefinition.BaseType.IsNil ? null : myAssembly.DecodeType(myDefinition.BaseType, Context) as IMetadataClassType;
        myBaseRead = true;
        return myBase;
      }
    }

    public IMetadataClassType[] Interfaces =>
      myInterfaces ?? (myInterfaces = myDefinition.GetInterfaceImplementations()
        .Select(x => myAssembly.DecodeType(myAssembly.Reader.GetInterfaceImplementation(x).Interface, Context)).OfType<IMetadataClassType>().ToArray());

    public IMetadataMethod[] GetMethods() => myDefinition.GetMethods().Select(x => (IMetadataMethod) myAssembly.GetMethodInfo(x)).ToArray();
    public IMetadataField[] GetFields() => myDefinition.GetFields().Select(x => (IMetadataField) myAssembly.GetFieldInfo(x)).ToArray();
    public IMetadataTypeInfo[] GetNestedTypes() => myDefinition.GetNestedTypes().Select(x => (IMetadataTypeInfo) myAssembly.GetTypeInfo(x)).ToArray();

    internal MetadataTypeName[] CustomAttributesTypeNames => CustomAttributesReader.ReadTypeNames(myAssembly, myDefinition.GetCustomAttributes());

    /// <summary>The type's properties with their accessors.</summary>
    internal IMetadataProperty[] ReadProperties() => myDefinition.GetProperties().Select(handle =>
    {
      var definition = myAssembly.Reader.GetPropertyDefinition(handle);
      var accessors = definition.GetAccessors();
      var getter = accessors.Getter.IsNil ? null : (IMetadataMethod) myAssembly.GetMethodInfo(accessors.Getter);
      var setter = accessors.Setter.IsNil ? null : (IMetadataMethod) myAssembly.GetMethodInfo(accessors.Setter);
      return (IMetadataProperty) new MetadataProperty(myAssembly.Reader.GetString(definition.Name), this, getter, setter);
    }).ToArray();

    /// <summary>The MethodImpl rows of the type: which interface method each of its methods implements.</summary>
    internal MethodSpecification[] GetImplementedMethods(MethodDefinitionHandle body) =>
      myDefinition.GetMethodImplementations().Select(myAssembly.Reader.GetMethodImplementation)
        .Where(x => x.MethodBody.Kind == HandleKind.MethodDefinition && (MethodDefinitionHandle) x.MethodBody == body)
        .Select(x => myAssembly.ResolveMethod(x.MethodDeclaration, Context).MethodSpecification).ToArray();

    public override string ToString() => FullyQualifiedName;
  }

  internal sealed class MethodInfo : IMetadataMethod
  {
    private readonly MetadataAssembly myAssembly;
    private readonly MethodDefinitionHandle myHandle;
    private readonly MethodDefinition myDefinition;
    private IMetadataGenericArgument[] myGenericArguments;
    private MethodSignature mySignature;

    public MethodInfo(MetadataAssembly assembly, MethodDefinitionHandle handle)
    {
      myAssembly = assembly;
      myHandle = handle;
      myDefinition = assembly.Reader.GetMethodDefinition(handle);
      Name = assembly.Reader.GetString(myDefinition.Name);
      Token = new MetadataToken((uint) MetadataTokens.GetToken(handle));
      DeclaringType = assembly.GetTypeInfo(myDefinition.GetDeclaringType());
    }

    public string Name { get; }
    public MetadataToken Token { get; }
    public IMetadataTypeInfo DeclaringType { get; }
    internal int RelativeVirtualAddress => myDefinition.RelativeVirtualAddress;
    internal MetadataAssembly Assembly => myAssembly;
    internal GenericContext Context => new GenericContext(DeclaringType.GenericParameters, GenericArguments);

    public IMetadataGenericArgument[] GenericArguments =>
      myGenericArguments ?? (myGenericArguments = myDefinition.GetGenericParameters().Select(myAssembly.Reader.GetGenericParameter)
        .Select(x => (IMetadataGenericArgument) new MetadataGenericArgument(myAssembly.Reader.GetString(x.Name), (uint) x.Index, DeclaringType, this, x.Attributes)).ToArray());

    public MethodSignature Signature => mySignature ?? (mySignature = MetadataAssembly.ToSignature(myDefinition.DecodeSignature(myAssembly.SignatureProvider, Context)));

    public IMetadataParameter[] Parameters
    {
      get
      {
        var rows = myDefinition.GetParameters().Select(myAssembly.Reader.GetParameter).Where(x => x.SequenceNumber > 0)
          .ToDictionary(x => x.SequenceNumber);
        return Signature.ParameterTypes.Select((type, i) => (IMetadataParameter) (rows.TryGetValue(i + 1, out var row)
          ? new Parameter(myAssembly.Reader.GetString(row.Name), type, IsParamArray(row), row.GetDefaultValue().IsNil ? null : new System.Func<object>(() => ReadConstant(row.GetDefaultValue())), (row.Attributes & ParameterAttributes.HasDefault) != 0)
          : new Parameter("arg" + i, type))).ToArray();
      }
    }

    public IMetadataReturnValue ReturnValue => new Parameter(null, Signature.ReturnType);
    public bool IsStatic => (myDefinition.Attributes & MethodAttributes.Static) != 0;
    public bool IsVirtual => (myDefinition.Attributes & MethodAttributes.Virtual) != 0;
    public bool IsAbstract => (myDefinition.Attributes & MethodAttributes.Abstract) != 0;
    public bool IsNewSlot => (myDefinition.Attributes & MethodAttributes.NewSlot) != 0;
    public bool IsSpecialName => (myDefinition.Attributes & MethodAttributes.SpecialName) != 0;
    public bool IsRuntimeSpecialName => (myDefinition.Attributes & MethodAttributes.RTSpecialName) != 0;
    public bool IsPublic => (myDefinition.Attributes & MethodAttributes.MemberAccessMask) == MethodAttributes.Public;
    public bool IsFamily => (myDefinition.Attributes & MethodAttributes.MemberAccessMask) == MethodAttributes.Family;
    public bool IsFamilyOrAssembly => (myDefinition.Attributes & MethodAttributes.MemberAccessMask) == MethodAttributes.FamORAssem;
    public bool IsFamilyAndAssembly => (myDefinition.Attributes & MethodAttributes.MemberAccessMask) == MethodAttributes.FamANDAssem;
    public MethodSpecification[] ImplementedMethods => ((TypeInfo) DeclaringType).GetImplementedMethods(myHandle);
    public IMetadataCustomAttribute[] CustomAttributes => CustomAttributesReader.Read(myAssembly, myDefinition.GetCustomAttributes());
    public MetadataTypeName[] CustomAttributesTypeNames => CustomAttributesReader.ReadTypeNames(myAssembly, myDefinition.GetCustomAttributes());

    public override string ToString() => DeclaringType.FullyQualifiedName + "." + Name;

    private bool IsParamArray(System.Reflection.Metadata.Parameter row) =>
      CustomAttributesReader.ReadTypeNames(myAssembly, row.GetCustomAttributes()).Any(n => n.FullName.GetText() == "System.ParamArrayAttribute");

    private object ReadConstant(ConstantHandle handle) => FieldInfo.ReadConstant(myAssembly, handle);

    private sealed class Parameter : IMetadataParameter, IMetadataReturnValue
    {
      private readonly System.Func<object> myDefaultValue;

      public Parameter(string name, IMetadataType type, bool isParamArray = false, System.Func<object> defaultValue = null, bool hasDefault = false)
      {
        Name = name;
        Type = type;
        IsParamArray = isParamArray;
        myDefaultValue = defaultValue;
        HasDefaultValue = hasDefault;
      }

      public string Name { get; }
      public IMetadataType Type { get; }
      public bool IsParamArray { get; }
      public bool HasDefaultValue { get; }
      public object GetDefaultValue() => myDefaultValue?.Invoke();
    }
  }

  /// <summary>Get, Set, Address or a constructor of an array type, which has no definition in metadata.</summary>
  internal sealed class ArrayMethodInfo : IMetadataArrayMethod
  {
    public ArrayMethodInfo(string name, MethodSignature signature, IMetadataArrayType arrayType)
    {
      Name = name;
      Signature = signature;
      ArrayType = arrayType;
    }

    public IMetadataArrayType ArrayType { get; }
    public string Name { get; }
    public MetadataToken Token => MetadataToken.Nil;
    public IMetadataTypeInfo DeclaringType => ArrayType.GetTypeInfoForMetadataType();
    public MethodSignature Signature { get; }
    public IMetadataParameter[] Parameters => new IMetadataParameter[0];
    public IMetadataReturnValue ReturnValue => null;
    public IMetadataGenericArgument[] GenericArguments => new IMetadataGenericArgument[0];
    public bool IsStatic => false;
    public bool IsVirtual => false;
    public bool IsAbstract => false;
    public bool IsNewSlot => false;
    public bool IsSpecialName => Name == ".ctor";
    public bool IsRuntimeSpecialName => Name == ".ctor";
    public bool IsPublic => true;
    public bool IsFamily => false;
    public bool IsFamilyOrAssembly => false;
    public bool IsFamilyAndAssembly => false;
    public MethodSpecification[] ImplementedMethods => new MethodSpecification[0];
    public IMetadataCustomAttribute[] CustomAttributes => new IMetadataCustomAttribute[0];
    public MetadataTypeName[] CustomAttributesTypeNames => new MetadataTypeName[0];
    public override string ToString() => ArrayType.FullName + "::" + Name;
  }

  internal sealed class FieldInfo : IMetadataField
  {
    private readonly MetadataAssembly myAssembly;
    private readonly FieldDefinition myDefinition;
    private IMetadataType myType;

    public FieldInfo(MetadataAssembly assembly, FieldDefinitionHandle handle)
    {
      myAssembly = assembly;
      myDefinition = assembly.Reader.GetFieldDefinition(handle);
      Name = assembly.Reader.GetString(myDefinition.Name);
      Token = new MetadataToken((uint) MetadataTokens.GetToken(handle));
      DeclaringType = assembly.GetTypeInfo(myDefinition.GetDeclaringType());
    }

    public string Name { get; }
    public MetadataToken Token { get; }
    public IMetadataTypeInfo DeclaringType { get; }
    public IMetadataType Type => myType ?? (myType = myDefinition.DecodeSignature(myAssembly.SignatureProvider, ((TypeInfo) DeclaringType).Context));
    public bool IsStatic => (myDefinition.Attributes & FieldAttributes.Static) != 0;
    public bool IsLiteral => (myDefinition.Attributes & FieldAttributes.Literal) != 0;
    public bool IsPrivate => (myDefinition.Attributes & FieldAttributes.FieldAccessMask) == FieldAttributes.Private;

    /// <summary>The value of a constant field, from its Constant row.</summary>
    internal object ReadLiteralValue() => ReadConstant(myAssembly, myDefinition.GetDefaultValue());

    internal static object ReadConstant(MetadataAssembly assembly, ConstantHandle handle)
    {
      if (handle.IsNil) return null;
      var constant = assembly.Reader.GetConstant(handle);
      var blob = assembly.Reader.GetBlobReader(constant.Value);
      switch (constant.TypeCode)
      {
        case ConstantTypeCode.Boolean: return blob.ReadBoolean();
        case ConstantTypeCode.Char: return blob.ReadChar();
        case ConstantTypeCode.SByte: return blob.ReadSByte();
        case ConstantTypeCode.Byte: return blob.ReadByte();
        case ConstantTypeCode.Int16: return blob.ReadInt16();
        case ConstantTypeCode.UInt16: return blob.ReadUInt16();
        case ConstantTypeCode.Int32: return blob.ReadInt32();
        case ConstantTypeCode.UInt32: return blob.ReadUInt32();
        case ConstantTypeCode.Int64: return blob.ReadInt64();
        case ConstantTypeCode.UInt64: return blob.ReadUInt64();
        case ConstantTypeCode.Single: return blob.ReadSingle();
        case ConstantTypeCode.Double: return blob.ReadDouble();
        case ConstantTypeCode.String: return blob.ReadUTF16(blob.Length);
        default: return null;
      }
    }
    public override string ToString() => DeclaringType.FullyQualifiedName + "." + Name;
  }
}
