// Stand-in for the IDE platform's project model (JetBrains.ProjectModel.ISolution, Solution, IProjectFile,
// IProjectModelZone): the open solution, a container of solution components and the top folder of its projects.
// Plain: it holds what it is given.
using System.Collections.Generic;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.Components;
using JetBrains.Application.Threading;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Util;

namespace JetBrains.ProjectModel
{
  public interface ISolution : IComponentContainer, IProjectModelElement
  {
    /// <summary>The solution's top-level solution folders and projects.</summary>
    IList<IProjectModelElement> GetSubItems();

    /// <summary>The locks of the solution's model: the shell's.</summary>
    IShellLocks Locks { get; }
  }

  public class Solution : ComponentContainer, ISolution
  {
    public Solution(string name)
    {
      Name = name;
    }

    public string Name { get; }

    private readonly List<IProjectModelElement> myItems = new List<IProjectModelElement>();

    public IList<IProjectModelElement> GetSubItems() => myItems;

    public IShellLocks Locks => TryGetComponent<IShellLocks>() ?? Shell.Instance.GetComponent<IShellLocks>();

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
