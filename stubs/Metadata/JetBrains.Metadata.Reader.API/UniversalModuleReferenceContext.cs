// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API.UniversalModuleReferenceContext): the
// context for resolving references that no particular module makes.
namespace JetBrains.Metadata.Reader.API
{
  public sealed class UniversalModuleReferenceContext : IModuleReferenceResolveContext
  {
    public static readonly UniversalModuleReferenceContext Instance = new UniversalModuleReferenceContext();

    private UniversalModuleReferenceContext()
    {
    }
  }
}
