// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API.IModuleReferenceResolveContext): the module
// whose reference is being resolved. It stood in stubs/Metadata before part 034, whose lookup takes it from the code
// model here (CompilationContextCookie.GetContext); stubs/Metadata builds on this assembly.
namespace JetBrains.Metadata.Reader.API
{
  public interface IModuleReferenceResolveContext
  {
  }
}
