// Stand-in for the IDE platform's project model (JetBrains.ProjectModel.ISolutionOwner's implementation). Plain: keeps
// what it is given.
namespace JetBrains.ProjectModel
{
  public class SolutionOwner : ISolutionOwner
  {
    public SolutionOwner(bool isRealSolutionOwner)
    {
      IsRealSolutionOwner = isRealSolutionOwner;
    }

    public bool IsRealSolutionOwner { get; }
  }
}
