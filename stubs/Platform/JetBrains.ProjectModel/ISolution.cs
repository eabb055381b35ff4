// Stand-in for the IDE platform's project model (JetBrains.ProjectModel.ISolution, Solution, IProjectFile,
// IProjectModelZone): the open solution, a container of solution components and the top folder of its projects.
// Plain: it holds what it is given.
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.Components;
using JetBrains.Util;

namespace JetBrains.ProjectModel
{
  public interface ISolution : IComponentContainer, IProjectModelElement
  {
    /// <summary>The solution's top-level solution folders and projects.</summary>
    IList<IProjectModelElement> GetSubItems();

    FileSystemPath SolutionFilePath { get; }
    JetBrains.Application.Threading.IShellLocks Locks { get; }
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
    public FileSystemPath SolutionFilePath { get; set; } = FileSystemPath.Empty;
    public FileSystemPath SolutionDirectory => SolutionFilePath.Directory;
    public Lifetimes.Lifetime Lifetime { get; } = Lifetimes.Lifetime.Eternal;
    public JetBrains.Application.Threading.IShellLocks Locks { get; set; } = new JetBrains.Application.Threading.ShellLocks();

    public IList<IProjectModelElement> GetSubItems() => myItems;

    /// <summary>The projects of the solution and of its folders (solution folders included).</summary>
    public ICollection<IProject> Projects => Flatten(myItems).ToList();

    private static IEnumerable<IProject> Flatten(IEnumerable<IProjectModelElement> items)
    {
      foreach (var item in items)
      {
        if (item is IProject project)
          yield return project;
        if (item is IProjectFolder folder)
          foreach (var nested in Flatten(folder.GetSubItems()))
            yield return nested;
      }
    }

    /// <summary>Adds the project at the solution's top level.</summary>
    public T AddProject<T>(T project) where T : IProject
    {
      myItems.Add(project);
      return project;
    }

    /// <summary>Takes the project out of the solution (and out of its folder).</summary>
    public bool RemoveProject(IProject project)
    {
      if (project is ProjectItemBase item && item.ParentFolder is ProjectFolder folder)
        return folder.RemoveItem(item);
      return myItems.Remove(project);
    }

    public ISolution GetSolution() => this;
    public bool IsValid() => true;
    public IProjectModelElementPointer CreatePointer() => new SolutionPointer();
    public void Accept(ProjectVisitor visitor) => visitor.VisitSolution(this);

    public override string ToString() => Name;

    /// <summary>Finds the solution it is asked in.</summary>
    private sealed class SolutionPointer : IProjectModelElementPointer
    {
      public IProjectModelElement GetValidProjectElement(ISolution solution) => solution;
    }
  }

  public interface IProjectFile : IProjectItem
  {
  }

  public interface IProjectModelZone : IZone
  {
  }
}
