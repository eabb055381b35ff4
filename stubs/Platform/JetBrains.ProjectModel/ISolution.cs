// Stand-in for the IDE platform's project model (JetBrains.ProjectModel.ISolution, Solution, IProjectFile,
// IProjectModelZone): the open solution, a container of solution components and the top folder of its projects.
// Plain: it holds what it is given.
using System.Collections.Generic;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.Components;
using JetBrains.Util;

namespace JetBrains.ProjectModel
{
  public interface ISolution : IComponentContainer, IProjectModelElement
  {
    /// <summary>The solution's top-level solution folders and projects.</summary>
    IList<IProjectModelElement> GetSubItems();
  }

  public class Solution : ComponentContainer, ISolution
  {
    private readonly List<IProjectModelElement> myItems = new List<IProjectModelElement>();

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

    public IList<IProjectModelElement> GetSubItems() => myItems;

    /// <summary>The projects of the solution and of its folders.</summary>
    public IEnumerable<IProject> Projects => Flatten(myItems);

    private static IEnumerable<IProject> Flatten(IEnumerable<IProjectModelElement> items)
    {
      foreach (var item in items)
        if (item is IProject project)
          yield return project;
        else if (item is IProjectFolder folder)
          foreach (var nested in Flatten(folder.GetSubItems()))
            yield return nested;
    }

    public void AddProject(IProject project) => myItems.Add(project);

    public override string ToString() => Name;
  }

  public interface IProjectFile
  {
    FileSystemPath Location { get; }
  }

  public interface IProjectModelZone : IZone
  {
  }
}
