// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API): reading custom attributes of metadata
// entities and their constant arguments through System.Reflection.Metadata.
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection.Metadata;
using JetBrains.Metadata.Utils;

namespace JetBrains.Metadata.Reader.API
{
  internal static class CustomAttributesReader
  {
    public static IMetadataCustomAttribute[] Read(MetadataAssembly assembly, CustomAttributeHandleCollection handles)
    {
      var provider = new TypeProvider(assembly);
      return handles.Select(handle =>
      {
        var value = assembly.Reader.GetCustomAttribute(handle).DecodeValue(provider);
        return (IMetadataCustomAttribute) new CustomAttribute(
          value.FixedArguments.Select(ToValue).ToArray(),
          value.NamedArguments.Where(a => a.Kind == CustomAttributeNamedArgumentKind.Property)
            .Select(a => new PropertyInitialization(new MetadataMemberName(a.Name), ToValue(new CustomAttributeTypedArgument<IMetadataType>(a.Type, a.Value)))).ToArray(),
          value.NamedArguments.Where(a => a.Kind == CustomAttributeNamedArgumentKind.Field)
            .Select(a => new FieldInitialization(new MetadataMemberName(a.Name), ToValue(new CustomAttributeTypedArgument<IMetadataType>(a.Type, a.Value)))).ToArray());
      }).ToArray();
    }

    /// <summary>The attribute types, read from the constructors' owners without resolving them.</summary>
    public static MetadataTypeName[] ReadTypeNames(MetadataAssembly assembly, CustomAttributeHandleCollection handles)
    {
      var reader = assembly.Reader;
      return handles.Select(handle =>
      {
        var constructor = reader.GetCustomAttribute(handle).Constructor;
        var owner = constructor.Kind == HandleKind.MethodDefinition
          ? (EntityHandle) reader.GetMethodDefinition((MethodDefinitionHandle) constructor).GetDeclaringType()
          : reader.GetMemberReference((MemberReferenceHandle) constructor).Parent;
        return new MetadataTypeName(GetFullName(reader, owner));
      }).ToArray();
    }

    private static string GetFullName(MetadataReader reader, EntityHandle type)
    {
      switch (type.Kind)
      {
        case HandleKind.TypeDefinition:
        {
          var definition = reader.GetTypeDefinition((TypeDefinitionHandle) type);
          var declaring = definition.GetDeclaringType();
          return declaring.IsNil ? Join(reader.GetString(definition.Namespace), reader.GetString(definition.Name))
            : GetFullName(reader, declaring) + "+" + reader.GetString(definition.Name);
        }
        case HandleKind.TypeReference:
        {
          var reference = reader.GetTypeReference((TypeReferenceHandle) type);
          return reference.ResolutionScope.Kind == HandleKind.TypeReference
            ? GetFullName(reader, (EntityHandle) reference.ResolutionScope) + "+" + reader.GetString(reference.Name)
            : Join(reader.GetString(reference.Namespace), reader.GetString(reference.Name));
        }
        default:
          return "";
      }
    }

    private static string Join(string ns, string name) => ns.Length == 0 ? name : ns + "." + name;

    private static MetadataAttributeValue ToValue(CustomAttributeTypedArgument<IMetadataType> argument)
    {
      if (argument.Value is ImmutableArray<CustomAttributeTypedArgument<IMetadataType>> elements)
        return new MetadataAttributeValue(argument.Type, elements.Select(ToValue).ToArray());
      if (argument.Type is IMetadataArrayType && argument.Value == null)
        return new MetadataAttributeValue(argument.Type, (MetadataAttributeValue[]) null);
      return new MetadataAttributeValue(argument.Type, argument.Value);
    }

    private sealed class CustomAttribute : IMetadataCustomAttribute
    {
      public CustomAttribute(MetadataAttributeValue[] constructorArguments, PropertyInitialization[] properties, FieldInitialization[] fields)
      {
        ConstructorArguments = constructorArguments;
        InitializedProperties = properties;
        InitializedFields = fields;
      }

      public MetadataAttributeValue[] ConstructorArguments { get; }
      public PropertyInitialization[] InitializedProperties { get; }
      public FieldInitialization[] InitializedFields { get; }
    }

    /// <summary>The types of attribute arguments; enums are read as their underlying type.</summary>
    private sealed class TypeProvider : ICustomAttributeTypeProvider<IMetadataType>
    {
      private readonly MetadataAssembly myAssembly;

      public TypeProvider(MetadataAssembly assembly)
      {
        myAssembly = assembly;
      }

      public IMetadataType GetPrimitiveType(PrimitiveTypeCode typeCode) => myAssembly.SignatureProvider.GetPrimitiveType(typeCode);
      public IMetadataType GetTypeFromDefinition(MetadataReader reader, TypeDefinitionHandle handle, byte rawTypeKind) => myAssembly.SignatureProvider.GetTypeFromDefinition(reader, handle, rawTypeKind);
      public IMetadataType GetTypeFromReference(MetadataReader reader, TypeReferenceHandle handle, byte rawTypeKind) => myAssembly.SignatureProvider.GetTypeFromReference(reader, handle, rawTypeKind);
      public IMetadataType GetSZArrayType(IMetadataType elementType) => myAssembly.SignatureProvider.GetSZArrayType(elementType);
      public IMetadataType GetSystemType() => GetTypeFromSerializedName("System.Type");
      public bool IsSystemType(IMetadataType type) => type.FullName == "System.Type";

      public IMetadataType GetTypeFromSerializedName(string name)
      {
        var typeName = name.Split(',')[0].Trim();
        return myAssembly.GetTypeInfoFromQualifiedName(typeName, true)?.AsOpenClassType()
               ?? throw new BadImageFormatException($"Attribute argument type {name} is not found");
      }

      public PrimitiveTypeCode GetUnderlyingEnumType(IMetadataType type)
      {
        var valueField = type.GetTypeInfoForMetadataType()?.GetFields().FirstOrDefault(f => !f.IsStatic)
                         ?? throw new BadImageFormatException($"{type.FullName} is not an enum");
        switch (valueField.Type.FullName)
        {
          case "System.SByte": return PrimitiveTypeCode.SByte;
          case "System.Byte": return PrimitiveTypeCode.Byte;
          case "System.Int16": return PrimitiveTypeCode.Int16;
          case "System.UInt16": return PrimitiveTypeCode.UInt16;
          case "System.UInt32": return PrimitiveTypeCode.UInt32;
          case "System.Int64": return PrimitiveTypeCode.Int64;
          case "System.UInt64": return PrimitiveTypeCode.UInt64;
          default: return PrimitiveTypeCode.Int32;
        }
      }
    }
  }
}
