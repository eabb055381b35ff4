// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API.IMetadataCustomAttribute,
// MetadataAttributeValue): a custom attribute applied in metadata, with its decoded arguments.
namespace JetBrains.Metadata.Reader.API
{
  public interface IMetadataCustomAttribute
  {
    MetadataAttributeValue[] ConstructorArguments { get; }
    PropertyInitialization[] InitializedProperties { get; }
    FieldInitialization[] InitializedFields { get; }
  }

  /// <summary>A constant argument: a value, or, for an array type, the values of its elements.</summary>
  public class MetadataAttributeValue
  {
    public MetadataAttributeValue(IMetadataType type, object value)
    {
      Type = type;
      Value = value;
    }

    public MetadataAttributeValue(IMetadataType type, MetadataAttributeValue[] valuesArray)
    {
      Type = type;
      ValuesArray = valuesArray;
    }

    public IMetadataType Type { get; }
    public object Value { get; }
    public MetadataAttributeValue[] ValuesArray { get; }
  }

  /// <summary>A named argument that sets a property.</summary>
  public class PropertyInitialization
  {
    public PropertyInitialization(MetadataMemberName property, MetadataAttributeValue value)
    {
      Property = property;
      Value = value;
    }

    public MetadataMemberName Property { get; }
    public MetadataAttributeValue Value { get; }
  }

  /// <summary>A named argument that sets a field.</summary>
  public class FieldInitialization
  {
    public FieldInitialization(MetadataMemberName field, MetadataAttributeValue value)
    {
      Field = field;
      Value = value;
    }

    public MetadataMemberName Field { get; }
    public MetadataAttributeValue Value { get; }
  }

  /// <summary>The name of the member a named argument sets.</summary>
  public class MetadataMemberName
  {
    public MetadataMemberName(string name)
    {
      Name = name;
    }

    public string Name { get; }
  }
}
