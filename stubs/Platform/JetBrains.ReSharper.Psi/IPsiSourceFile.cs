// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.IPsiSourceFile): a source file of the code model: its file
// type, its project file and the context its references resolve in.
using JetBrains.Metadata.Reader.API;
using JetBrains.ProjectModel;

namespace JetBrains.ReSharper.Psi
{
  public interface IPsiSourceFile
  {
    ProjectFileType LanguageType { get; }
    IProjectFile ToProjectFile();
    IModuleReferenceResolveContext GetResolveContext();
  }
}
