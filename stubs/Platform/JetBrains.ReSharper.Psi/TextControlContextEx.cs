// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi: the module context of an editor's document). Plain: the
// universal context.
using JetBrains.Metadata.Reader.API;
using JetBrains.ProjectModel;
using JetBrains.TextControl;

namespace JetBrains.ReSharper.Psi
{
  public static class TextControlContextEx
  {
    public static IModuleReferenceResolveContext GetContext(this ITextControl textControl, ISolution solution) =>
      UniversalModuleReferenceContext.Instance;
  }
}
