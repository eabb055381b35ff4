// Stand-in for the IDE platform's project model (a project and the assembly it builds). Plain data.
namespace JetBrains.ProjectModel
{
  public class Project : IProject
  {
    public Project(string name, string outputAssemblyName, Util.FileSystemPath outputFilePath = null)
    {
      Name = name;
      OutputAssemblyName = outputAssemblyName;
      OutputFilePath = outputFilePath;
    }

    public string Name { get; }
    public string OutputAssemblyName { get; }

    /// <summary>The assembly file the project builds; null when not known.</summary>
    public Util.FileSystemPath OutputFilePath { get; }
    public bool IsValid { get; set; } = true;

    public override string ToString() => Name;
  }
}
