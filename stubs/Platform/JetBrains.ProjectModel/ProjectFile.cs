// Stand-in for the IDE platform's project model (a file of a project). Plain data.
using JetBrains.Util;

namespace JetBrains.ProjectModel
{
  public class ProjectFile : IProjectFile
  {
    public ProjectFile(FileSystemPath location)
    {
      Location = location;
    }

    public FileSystemPath Location { get; }

    public override string ToString() => Location.FullPath;
  }
}
