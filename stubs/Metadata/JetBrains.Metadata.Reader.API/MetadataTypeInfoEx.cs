// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API): conversions of a type definition.
namespace JetBrains.Metadata.Reader.API
{
  public static class MetadataTypeInfoEx
  {
    /// <summary>The type as a class type without generic arguments; null for no type.</summary>
    public static IMetadataClassType ToClassType(this IMetadataTypeInfo typeInfo) => typeInfo == null ? null : new MetadataClassType(typeInfo, null);
  }
}
