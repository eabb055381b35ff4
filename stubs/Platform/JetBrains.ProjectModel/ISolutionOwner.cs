// Stand-in for the IDE platform's project model (JetBrains.ProjectModel.ISolutionOwner): what owns the open solution;
// whether it is the IDE itself (tool windows are allowed then).
namespace JetBrains.ProjectModel
{
  public interface ISolutionOwner
  {
    bool IsRealSolutionOwner { get; }
  }
}
