// Stand-in for the IDE platform's project model (JetBrains.ProjectModel.ProjectFileType): a kind of project file (C#
// source, XML, ...). Plain: named.
namespace JetBrains.ProjectModel
{
  public class ProjectFileType
  {
    public ProjectFileType(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public override string ToString() => Name;
  }
}
