// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API): type members in general, properties,
// manifest resources, type comparison and construction, read from the assemblies' metadata.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Metadata.Utils;

namespace JetBrains.Metadata.Reader.API
{
  /// <summary>A member declared by a type: method, field or property.</summary>
  public interface IMetadataTypeMember
  {
    string Name { get; }
    IMetadataTypeInfo DeclaringType { get; }
  }

  public interface IMetadataProperty : IMetadataTypeMember
  {
    IMetadataMethod Getter { get; }
    IMetadataMethod Setter { get; }
    IMetadataType Type { get; }
  }

  public interface IMetadataManifestResource
  {
    string Name { get; }
  }

  internal sealed class MetadataProperty : IMetadataProperty
  {
    public MetadataProperty(string name, IMetadataTypeInfo declaringType, IMetadataMethod getter, IMetadataMethod setter)
    {
      Name = name;
      DeclaringType = declaringType;
      Getter = getter;
      Setter = setter;
    }

    public string Name { get; }
    public IMetadataTypeInfo DeclaringType { get; }
    public IMetadataMethod Getter { get; }
    public IMetadataMethod Setter { get; }
    public IMetadataType Type => Getter?.ReturnValue.Type ?? Setter?.Parameters.Last().Type;
    public override string ToString() => Name;
  }

  internal sealed class MetadataManifestResource : IMetadataManifestResource
  {
    public MetadataManifestResource(string name) => Name = name;
    public string Name { get; }
    public override string ToString() => Name;
  }

  public static class MetadataMembersEx
  {
    public static IMetadataProperty[] GetProperties(this IMetadataTypeInfo type) =>
      type is TypeInfo info ? info.ReadProperties() : new IMetadataProperty[0];

    /// <summary>The property the method is the getter or setter of; null for any other method.</summary>
    public static IMetadataProperty GetPropertyFromAccessor(this IMetadataMethod method) =>
      method.IsSpecialName ? method.DeclaringType.GetProperties().FirstOrDefault(x => x.Getter == method || x.Setter == method) : null;

    public static IMetadataManifestResource[] GetManifestResources(this IMetadataAssembly assembly) =>
      assembly is MetadataAssembly metadata
        ? metadata.Reader.ManifestResources.Select(x => (IMetadataManifestResource) new MetadataManifestResource(metadata.Reader.GetString(metadata.Reader.GetManifestResource(x).Name))).ToArray()
        : new IMetadataManifestResource[0];

    public static bool IsPrivate(this IMetadataField field) => field is FieldInfo info && info.IsPrivate;

    public static object GetLiteralValue(this IMetadataField field) => (field as FieldInfo)?.ReadLiteralValue();

    /// <summary>A static method of a static class whose first parameter is marked with [Extension].</summary>
    public static bool IsExtensionMethod(this IMetadataMethod method) =>
      method.IsStatic && method.Parameters.Length > 0 &&
      MetadataUtil.HasAttributeOfTypes(method, typeof(System.Runtime.CompilerServices.ExtensionAttribute));

    public static bool HasAttributeOfTypes(this IMetadataTypeInfo type, params Type[] attributeTypes) =>
      type is TypeInfo info && info.CustomAttributesTypeNames.Any(name => attributeTypes.Any(t => t.FullName == name.FullName.GetText()));
  }

  /// <summary>Equality of metadata types by structure (definition and arguments).</summary>
  public sealed class MetadataTypeComparer : IEqualityComparer<IMetadataType>
  {
    public static readonly MetadataTypeComparer Instance = new MetadataTypeComparer();

    public bool Equals(IMetadataType x, IMetadataType y) => ReferenceEquals(x, y) || x != null && y != null && x.IsEqualTo(y);

    public int GetHashCode(IMetadataType obj) => obj?.FullName?.GetHashCode() ?? 0;
  }

  public static class MetadataTypeFactory
  {
    public static IMetadataClassType CreateClassType(IMetadataTypeInfo type, IMetadataType[] arguments) => new MetadataClassType(type, arguments);

    public static IMetadataPointerType CreatePointerType(IMetadataType type) => new MetadataPointerType(type);
  }
}
