// Stand-in for the maker's metadata library (JetBrains.Metadata.Access.IMetadataAccess): an opened assembly's
// metadata.
namespace JetBrains.Metadata.Access
{
  public interface IMetadataAccess
  {
    System.Guid Mvid { get; }
  }
}
