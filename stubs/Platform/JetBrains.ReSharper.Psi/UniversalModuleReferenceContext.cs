// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.UniversalModuleReferenceContext): the context in which a
// reference resolves to any module.
using JetBrains.Metadata.Reader.API;

namespace JetBrains.ReSharper.Psi
{
  public sealed class UniversalModuleReferenceContext : IModuleReferenceResolveContext
  {
    public static readonly UniversalModuleReferenceContext Instance = new UniversalModuleReferenceContext();

    private UniversalModuleReferenceContext()
    {
    }
  }
}
