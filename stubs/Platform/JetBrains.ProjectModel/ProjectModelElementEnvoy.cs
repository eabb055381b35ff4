// Stand-in for the IDE platform's project model (JetBrains.ProjectModel.ProjectModelElementEnvoy): a project model
// element kept across changes of the solution. Plain: it keeps the element and gives it while it is valid.
namespace JetBrains.ProjectModel
{
  public class ProjectModelElementEnvoy
  {
    private readonly IProjectModelElement myElement;

    public ProjectModelElementEnvoy(IProjectModelElement element)
    {
      myElement = element;
    }

    public IProjectModelElement GetValidProjectElement() => myElement != null && myElement.IsValid() ? myElement : null;
  }
}
