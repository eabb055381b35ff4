// Stand-in for the IDE platform's file types (JetBrains.ProjectModel.FileTypes.IProjectFileTypeServices): the services
// of a project file type (its syntax highlighting, ...); null where a type has none.
namespace JetBrains.ProjectModel.FileTypes
{
  public interface IProjectFileTypeServices
  {
    T TryGetService<T>(ProjectFileType projectFileType) where T : class;
  }
}
