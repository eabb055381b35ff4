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
    public Solution(string name)
    {
      Name = name;
    }

    public string Name { get; }
  }

  public interface IProjectFile
  {
    FileSystemPath Location { get; }
  }

  public interface IProjectModelZone : IZone
  {
  }
}
