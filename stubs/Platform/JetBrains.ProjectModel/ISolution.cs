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
    FileSystemPath SolutionFilePath { get; }
    JetBrains.Application.Threading.IShellLocks Locks { get; }
  }

  public class Solution : ComponentContainer, ISolution
  {
    public Solution(string name)
    {
      Name = name;
    }

    public string Name { get; }
    public FileSystemPath SolutionFilePath { get; set; } = FileSystemPath.Empty;
    public JetBrains.Application.Threading.IShellLocks Locks { get; set; } = new JetBrains.Application.Threading.ShellLocks();
  }

  public interface IProjectFile : IProjectItem
  {
  }

  public interface IProjectModelZone : IZone
  {
  }
}
