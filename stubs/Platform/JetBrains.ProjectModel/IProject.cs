// Stand-in for the IDE platform's project model (JetBrains.ProjectModel.IProject): a project of the solution. Plain.
namespace JetBrains.ProjectModel
{
  public interface IProject
  {
    string Name { get; }
  }
}
