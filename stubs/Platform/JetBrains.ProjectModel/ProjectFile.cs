// Stand-in for the IDE platform's project model (a file of a project). Plain data: it holds its location, and its
// folder once a folder takes it.
using JetBrains.Util;

namespace JetBrains.ProjectModel
{
  public class ProjectFile : ProjectItemBase, IProjectFile
  {
    public ProjectFile(FileSystemPath location) : this(null, location)
    {
    }

    public ProjectFile(ISolution solution, FileSystemPath location) : base(solution, location.Name, location)
    {
    }

    public override void Accept(ProjectVisitor visitor) => visitor.VisitProjectFile(this);

    public override string ToString() => Location.FullPath;
  }
}
