// Stand-in for the IDE's module resolve contexts (JetBrains.Metadata.Reader.API.UniversalModuleReferenceContext): the
// context that resolves in every module. A marker.
namespace JetBrains.Metadata.Reader.API
{
  public sealed class UniversalModuleReferenceContext
  {
    public static readonly UniversalModuleReferenceContext Instance = new UniversalModuleReferenceContext();
  }
}
