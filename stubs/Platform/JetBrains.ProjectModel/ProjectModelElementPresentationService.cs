// Stand-in for the IDE platform's project model presentation (JetBrains.ProjectModel.ProjectModelElementPresentationService,
// JetBrains.ProjectModel.Resources.ProjectModelThemedIcons): the icon of a project, by the extension of its project
// file, and the project model's icon ids.
using JetBrains.UI.Icons;

namespace JetBrains.ProjectModel
{
  public class ProjectModelElementPresentationService
  {
    public IconId GetIcon(IProject project) =>
      new NamedIconId("Project." + (project.ProjectFile == null ? "NoFile" : project.ProjectFileLocation.ExtensionNoDot.ToLowerInvariant()));

    /// <summary>A project's icon; none for another element.</summary>
    public IconId GetIcon(IProjectModelElement element) => element is IProject project ? GetIcon(project) : null;
  }
}

namespace JetBrains.ProjectModel.Resources
{
  public static class ProjectModelThemedIcons
  {
    public static class SolutionFolder
    {
      public static readonly IconId Id = new NamedIconId("ProjectModelThemedIcons.SolutionFolder");
    }
  }
}
