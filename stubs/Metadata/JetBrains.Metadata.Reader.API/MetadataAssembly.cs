// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API): one assembly read through
// System.Reflection.Metadata, with its types, members and signatures; references to other assemblies are resolved
// through the loader.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Utils;
using JetBrains.Util;

namespace JetBrains.Metadata.Reader.API
{
  internal sealed class MetadataAssembly : IMetadataAssembly, IMetadataAssemblyInternals
  {
    private readonly PEReader myPeReader;
    private readonly ConcurrentDictionary<TypeDefinitionHandle, TypeInfo> myTypes = new ConcurrentDictionary<TypeDefinitionHandle, TypeInfo>();
    private readonly ConcurrentDictionary<MethodDefinitionHandle, MethodInfo> myMethods = new ConcurrentDictionary<MethodDefinitionHandle, MethodInfo>();
    private readonly ConcurrentDictionary<FieldDefinitionHandle, FieldInfo> myFields = new ConcurrentDictionary<FieldDefinitionHandle, FieldInfo>();
    private Dictionary<string, TypeDefinitionHandle> myTopLevelTypes;

    public MetadataAssembly(MetadataLoader loader, byte[] image, FileSystemPath location)
    {
      Loader = loader;
      Location = location;
      myPeReader = new PEReader(ImmutableArray.Create(image));
      Reader = myPeReader.GetMetadataReader();
      Mvid = Reader.GetGuid(Reader.GetModuleDefinition().Mvid);
      AssemblyName = Reader.IsAssembly ? AssemblyNameInfo.Create(Reader.GetAssemblyDefinition().GetAssemblyName()) : AssemblyNameInfo.Empty;
      ReferencedAssembliesNames = Reader.AssemblyReferences.Select(x => AssemblyNameInfo.Create(Reader.GetAssemblyReference(x).GetAssemblyName())).ToArray();
      SignatureProvider = new SignatureTypeProvider(this);
    }

    public MetadataLoader Loader { get; }
    public MetadataReader Reader { get; }
    public PEReader PeReader => myPeReader;
    internal SignatureTypeProvider SignatureProvider { get; }

    public Guid Mvid { get; }
    public AssemblyNameInfo AssemblyName { get; }
    public FileSystemPath Location { get; }
    public IMetadataAssemblyInternals Internals => this;
    public AssemblyNameInfo[] ReferencedAssembliesNames { get; }
    public AssemblyReference[] ReferencedAssemblies => ReferencedAssembliesNames.Select(name => new AssemblyReference(name)).ToArray();

    public IMetadataTypeInfo[] GetTypes() => Reader.TypeDefinitions.Select(GetTypeInfo).Where(x => x.Name != "<Module>").ToArray();

    internal TypeInfo GetTypeInfo(TypeDefinitionHandle handle) => myTypes.GetOrAdd(handle, h => new TypeInfo(this, h));
    internal MethodInfo GetMethodInfo(MethodDefinitionHandle handle) => myMethods.GetOrAdd(handle, h => new MethodInfo(this, h));
    internal FieldInfo GetFieldInfo(FieldDefinitionHandle handle) => myFields.GetOrAdd(handle, h => new FieldInfo(this, h));

    /// <summary>A type by its qualified name ("N.Outer+Inner`1"); with searchReferencedAssemblies, the referenced assemblies are searched too.</summary>
    public IMetadataTypeInfo GetTypeInfoFromQualifiedName(string qualifiedName, bool searchReferencedAssemblies)
    {
      var parts = qualifiedName.Split('+');
      TypeInfo result = null;
      if (GetTopLevelTypes().TryGetValue(parts[0], out var handle))
      {
        result = GetTypeInfo(handle);
        for (var i = 1; i < parts.Length && result != null; i++)
          result = (TypeInfo) result.GetNestedTypes().FirstOrDefault(x => x.Name == parts[i]);
      }
      if (result != null || !searchReferencedAssemblies) return result;
      return ReferencedAssembliesNames.Select(Loader.TryResolve).Where(x => x != null)
        .Select(x => x.GetTypeInfoFromQualifiedName(qualifiedName, false)).FirstOrDefault(x => x != null);
    }

    private Dictionary<string, TypeDefinitionHandle> GetTopLevelTypes()
    {
      if (myTopLevelTypes != null) return myTopLevelTypes;
      var result = new Dictionary<string, TypeDefinitionHandle>();
      foreach (var handle in Reader.TypeDefinitions)
      {
        var definition = Reader.GetTypeDefinition(handle);
        if (!definition.GetDeclaringType().IsNil) continue;
        var ns = Reader.GetString(definition.Namespace);
        result[ns.Length == 0 ? Reader.GetString(definition.Name) : ns + "." + Reader.GetString(definition.Name)] = handle;
      }
      return myTopLevelTypes = result;
    }

    public IMetadataTypeInfo GetTypeFromQualifiedName(string qualifiedName, bool ignoreCase) =>
      ignoreCase
        ? GetTypes().FirstOrDefault(x => !x.IsNested && string.Equals(x.FullyQualifiedName, qualifiedName, StringComparison.OrdinalIgnoreCase))
        : GetTypeInfoFromQualifiedName(qualifiedName, false);

    IMetadataType IMetadataAssemblyInternals.GetTypeFromQualifiedName(string qualifiedName, bool searchReferencedAssemblies)
    {
      var typeInfo = GetTypeInfoFromQualifiedName(qualifiedName, searchReferencedAssemblies);
      return typeInfo == null ? null : new MetadataClassType(typeInfo, null);
    }

    public IMetadataType GetTypeFromToken(MetadataToken token) => DecodeType(MetadataTokens.EntityHandle((int) token.Value), GenericContext.Empty);

    public IMetadataTypeInfo GetTypeInfoFromToken(MetadataToken token) => GetTypeFromToken(token).GetTypeInfoForMetadataType();

    public MethodSpecification GetMethodFromToken(MetadataToken token) =>
      ResolveMethod(MetadataTokens.EntityHandle((int) token.Value), GenericContext.Empty)?.MethodSpecification;

    internal IMetadataType DecodeType(EntityHandle handle, GenericContext context)
    {
      switch (handle.Kind)
      {
        case HandleKind.TypeDefinition:
          return new MetadataClassType(GetTypeInfo((TypeDefinitionHandle) handle), null);
        case HandleKind.TypeReference:
          var resolved = ResolveTypeReference((TypeReferenceHandle) handle);
          return resolved == null ? (IMetadataType) NullType.Instance : new MetadataClassType(resolved, null);
        case HandleKind.TypeSpecification:
          return Reader.GetTypeSpecification((TypeSpecificationHandle) handle).DecodeSignature(SignatureProvider, context);
        default:
          throw new BadImageFormatException($"Not a type token: {handle.Kind}");
      }
    }

    internal TypeInfo ResolveTypeReference(TypeReferenceHandle handle)
    {
      var reference = Reader.GetTypeReference(handle);
      var name = Reader.GetString(reference.Name);
      var ns = Reader.GetString(reference.Namespace);
      var fullName = ns.Length == 0 ? name : ns + "." + name;
      switch (reference.ResolutionScope.Kind)
      {
        case HandleKind.TypeReference:
          return (TypeInfo) ResolveTypeReference((TypeReferenceHandle) reference.ResolutionScope)?.GetNestedTypes().FirstOrDefault(x => x.Name == name);
        case HandleKind.AssemblyReference:
          var assemblyName = AssemblyNameInfo.Create(Reader.GetAssemblyReference((AssemblyReferenceHandle) reference.ResolutionScope).GetAssemblyName());
          return (Loader.TryResolve(assemblyName) as MetadataAssembly)?.FindExportedType(fullName);
        default:
          return (TypeInfo) GetTypeInfoFromQualifiedName(fullName, false);
      }
    }

    /// <summary>A top-level type defined here, or forwarded from here to another assembly.</summary>
    internal TypeInfo FindExportedType(string fullName)
    {
      if (GetTypeInfoFromQualifiedName(fullName, false) is TypeInfo own) return own;
      foreach (var handle in Reader.ExportedTypes)
      {
        var exported = Reader.GetExportedType(handle);
        var ns = Reader.GetString(exported.Namespace);
        var name = Reader.GetString(exported.Name);
        if ((ns.Length == 0 ? name : ns + "." + name) != fullName || exported.Implementation.Kind != HandleKind.AssemblyReference) continue;
        var assemblyName = AssemblyNameInfo.Create(Reader.GetAssemblyReference((AssemblyReferenceHandle) exported.Implementation).GetAssemblyName());
        return (Loader.TryResolve(assemblyName) as MetadataAssembly)?.FindExportedType(fullName);
      }
      return null;
    }

    /// <summary>A method token (definition, member reference or generic instantiation) as a method instantiation.</summary>
    internal MethodInstantiation ResolveMethod(EntityHandle handle, GenericContext context)
    {
      switch (handle.Kind)
      {
        case HandleKind.MethodDefinition:
        {
          var method = GetMethodInfo((MethodDefinitionHandle) handle);
          return new MethodInstantiation(new MethodSpecification(method, method.DeclaringType.AsOpenClassType()), null);
        }
        case HandleKind.MemberReference:
        {
          var reference = Reader.GetMemberReference((MemberReferenceHandle) handle);
          var owner = DecodeParent(reference.Parent, context);
          var name = Reader.GetString(reference.Name);
          // A member reference's signature names the generic parameters of its owner type (!n) and of the
          // method itself (!!n), not those of the method whose body refers to it.
          var signature = reference.DecodeMethodSignature(SignatureProvider,
            new GenericContext((owner as IMetadataClassType)?.Type.GenericParameters, null));
          var referenceSignature = ToSignature(signature);
          if (owner is IMetadataArrayType arrayType)
            return new MethodInstantiation(new MethodSpecification(new ArrayMethodInfo(name, referenceSignature, arrayType), null), null);
          var ownerClass = owner as IMetadataClassType;
          var method = ownerClass?.Type.GetMethods().FirstOrDefault(x => x.Name == name && SignaturesMatch(x.Signature, referenceSignature))
                       ?? throw new MissingMethodException(owner?.FullName, name);
          return new MethodInstantiation(new MethodSpecification(method, ownerClass), null);
        }
        case HandleKind.MethodSpecification:
        {
          var specification = Reader.GetMethodSpecification((MethodSpecificationHandle) handle);
          var generic = ResolveMethod(specification.Method, context);
          var arguments = specification.DecodeSignature(SignatureProvider, context).ToArray();
          return new MethodInstantiation(generic.MethodSpecification, arguments);
        }
        default:
          throw new BadImageFormatException($"Not a method token: {handle.Kind}");
      }
    }

    internal FieldSpecification ResolveField(EntityHandle handle, GenericContext context)
    {
      switch (handle.Kind)
      {
        case HandleKind.FieldDefinition:
        {
          var field = GetFieldInfo((FieldDefinitionHandle) handle);
          return new FieldSpecification(field, field.DeclaringType.AsOpenClassType());
        }
        case HandleKind.MemberReference:
        {
          var reference = Reader.GetMemberReference((MemberReferenceHandle) handle);
          var owner = DecodeParent(reference.Parent, context) as IMetadataClassType;
          var name = Reader.GetString(reference.Name);
          var field = owner?.Type.GetFields().FirstOrDefault(x => x.Name == name) ?? throw new MissingFieldException(owner?.FullName, name);
          return new FieldSpecification(field, owner);
        }
        default:
          throw new BadImageFormatException($"Not a field token: {handle.Kind}");
      }
    }

    private IMetadataType DecodeParent(EntityHandle parent, GenericContext context) =>
      parent.Kind == HandleKind.MethodDefinition
        ? GetMethodInfo((MethodDefinitionHandle) parent).DeclaringType.AsOpenClassType()
        : DecodeType(parent, context);

    internal static MethodSignature ToSignature(MethodSignature<IMetadataType> signature) =>
      new MethodSignature(signature.ReturnType, signature.ParameterTypes.Take(signature.RequiredParameterCount).ToArray(), signature.Header.IsInstance,
        signature.GenericParameterCount, signature.Header.CallingConvention == SignatureCallingConvention.VarArgs,
        signature.ParameterTypes.Skip(signature.RequiredParameterCount).ToArray());

    /// <summary>Signatures match when their shapes agree; generic parameters match by kind and position.</summary>
    private static bool SignaturesMatch(MethodSignature definition, MethodSignature reference) => definition.Equals(reference);

    public void Dispose() => myPeReader.Dispose();
    public override string ToString() => AssemblyName.ToString();
  }

  /// <summary>The generic parameters that !n and !!n in a signature stand for.</summary>
  internal sealed class GenericContext
  {
    public static readonly GenericContext Empty = new GenericContext(null, null);

    public GenericContext(IMetadataGenericArgument[] typeParameters, IMetadataGenericArgument[] methodParameters)
    {
      TypeParameters = typeParameters;
      MethodParameters = methodParameters;
    }

    public IMetadataGenericArgument[] TypeParameters { get; }
    public IMetadataGenericArgument[] MethodParameters { get; }
  }

  internal sealed class SignatureTypeProvider : ISignatureTypeProvider<IMetadataType, GenericContext>
  {
    private readonly MetadataAssembly myAssembly;

    public SignatureTypeProvider(MetadataAssembly assembly)
    {
      myAssembly = assembly;
    }

    public IMetadataType GetPrimitiveType(PrimitiveTypeCode typeCode)
    {
      var name = MetadataLoader.GetWellKnownTypeName((ElementType) (byte) typeCode);
      var typeInfo = myAssembly.GetTypeInfoFromQualifiedName(name, false) ?? myAssembly.Loader.CoreLibrary.GetTypeInfoFromQualifiedName(name, false);
      return typeInfo == null ? (IMetadataType) NullType.Instance : new MetadataClassType(typeInfo, null);
    }

    public IMetadataType GetTypeFromDefinition(MetadataReader reader, TypeDefinitionHandle handle, byte rawTypeKind) => myAssembly.DecodeType(handle, GenericContext.Empty);
    public IMetadataType GetTypeFromReference(MetadataReader reader, TypeReferenceHandle handle, byte rawTypeKind) => myAssembly.DecodeType(handle, GenericContext.Empty);
    public IMetadataType GetTypeFromSpecification(MetadataReader reader, GenericContext genericContext, TypeSpecificationHandle handle, byte rawTypeKind) => myAssembly.DecodeType(handle, genericContext);

    public IMetadataType GetGenericInstantiation(IMetadataType genericType, ImmutableArray<IMetadataType> typeArguments) =>
      genericType is IMetadataClassType classType ? new MetadataClassType(classType.Type, typeArguments.ToArray()) : genericType;

    public IMetadataType GetGenericTypeParameter(GenericContext genericContext, int index) =>
      new MetadataGenericArgumentReferenceType(genericContext?.TypeParameters?[index] ?? new MetadataGenericArgument("!" + index, (uint) index, null, null));

    public IMetadataType GetGenericMethodParameter(GenericContext genericContext, int index) =>
      new MetadataGenericArgumentReferenceType(genericContext?.MethodParameters?[index] ?? new UnboundMethodParameter(index));

    public IMetadataType GetSZArrayType(IMetadataType elementType) => new MetadataArrayType(elementType, 1, true, myAssembly.Loader.GetWellKnownType(ElementType.Array));
    public IMetadataType GetArrayType(IMetadataType elementType, ArrayShape shape) =>
      new MetadataArrayType(elementType, (uint) shape.Rank, false, myAssembly.Loader.GetWellKnownType(ElementType.Array), shape.Sizes.ToArray(), shape.LowerBounds.ToArray());
    public IMetadataType GetByReferenceType(IMetadataType elementType) => new MetadataReferenceType(elementType);
    public IMetadataType GetPointerType(IMetadataType elementType) => new MetadataPointerType(elementType);
    public IMetadataType GetPinnedType(IMetadataType elementType) => elementType;
    public IMetadataType GetModifiedType(IMetadataType modifier, IMetadataType unmodifiedType, bool isRequired) => unmodifiedType;
    public IMetadataType GetFunctionPointerType(MethodSignature<IMetadataType> signature) => new MetadataFunctionPointerType(MetadataAssembly.ToSignature(signature));

    /// <summary>A method's generic parameter seen from a member reference, known only by its position.</summary>
    private sealed class UnboundMethodParameter : IMetadataGenericArgument
    {
      public UnboundMethodParameter(int index)
      {
        Index = (uint) index;
      }

      public string Name => "!!" + Index;
      public uint Index { get; }
      public GenericArgumentKind Kind => GenericArgumentKind.Method;
      public IMetadataTypeInfo TypeOwner => null;
      public bool IsCovariant => false;
      public bool IsContravariant => false;
      public bool HasClassConstraint => false;
    }
  }
}
