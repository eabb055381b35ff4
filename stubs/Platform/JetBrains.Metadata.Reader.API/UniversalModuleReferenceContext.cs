// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API.UniversalModuleReferenceContext): the
// context for resolving references that no particular module makes. It stood in stubs/Metadata before part 034, whose
// code model (CompilationContextCookie) gives it; stubs/Metadata builds on this assembly.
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
