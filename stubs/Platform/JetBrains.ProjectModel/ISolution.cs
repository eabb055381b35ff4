// Stand-in for the IDE platform's project model (JetBrains.ProjectModel.ISolution, Solution, IProjectFile,
// IProjectModelZone): the open solution, a container of solution components. Plain: it holds what it is given.
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.Components;
using JetBrains.Util;

namespace JetBrains.ProjectModel
{
  public interface ISolution : IComponentContainer
  {
    string Name { get; }
  }

  public class Solution : ComponentContainer, ISolution
  {
    private readonly System.Collections.Generic.List<IProject> myProjects = new System.Collections.Generic.List<IProject>();

    public Solution(string name)
    {
      Name = name;
    }

    /// <summary>A solution of the file, open for the lifetime.</summary>
    public Solution(string name, FileSystemPath solutionFilePath, Lifetimes.Lifetime lifetime) : this(name)
    {
      SolutionFilePath = solutionFilePath;
      Lifetime = lifetime;
    }

    public string Name { get; }
    public FileSystemPath SolutionFilePath { get; }
    public FileSystemPath SolutionDirectory => SolutionFilePath?.Directory;
    public Lifetimes.Lifetime Lifetime { get; }
    public System.Collections.Generic.IReadOnlyList<IProject> Projects => myProjects;

    public void AddProject(IProject project) => myProjects.Add(project);
  }

  public interface IProjectFile
  {
    FileSystemPath Location { get; }
  }

  public interface IProjectModelZone : IZone
  {
  }
}
