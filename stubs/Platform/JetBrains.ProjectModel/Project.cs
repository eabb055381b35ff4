// Stand-in for the IDE platform's project model (a project and the assembly it builds). Plain data.
namespace JetBrains.ProjectModel
{
  public class Project : IProject
  {
    public Project(string name, string outputAssemblyName)
    {
      Name = name;
      OutputAssemblyName = outputAssemblyName;
    }

    public string Name { get; }
    public string OutputAssemblyName { get; }
    public bool IsValid { get; set; } = true;

    public override string ToString() => Name;
  }
}
