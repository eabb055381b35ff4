// Stand-in for the IDE platform's project model (JetBrains.ProjectModel.ISolutionOwner): what opened the solution;
// only the real owner (the IDE, not a test host) has tool windows.
namespace JetBrains.ProjectModel
{
  public interface ISolutionOwner
  {
    bool IsRealSolutionOwner { get; }
  }
}
