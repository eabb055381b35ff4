// Stand-in for the IDE's file templates
// (JetBrains.ReSharper.Feature.Services.LiveTemplates.FileTemplates.ProjectFolderWithLocation): the project folder a
// new file goes into and its place on disk.
using JetBrains.ProjectModel;
using JetBrains.Util;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.FileTemplates
{
  public class ProjectFolderWithLocation
  {
    public ProjectFolderWithLocation(IProjectFolder folder, FileSystemPath location)
    {
      Folder = folder;
      Location = location;
    }

    public IProjectFolder Folder { get; }
    public FileSystemPath Location { get; }
  }
}
