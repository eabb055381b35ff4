/*
 * Decides which projects appear in the solution tree. A project must be non-null, must be physical
 * or come from the user view, and must also pass the extra filter.
 */
using JetBrains.Annotations;
using JetBrains.ProjectModel;

namespace JetBrains.Psi.Features.UI.SolutionTree
{
  public class ProjectFilter
  {
    public static  bool IsAcceptable([CanBeNull] IProject project)
    {
      if (project == null)
      {
        return false;
      }

      ProjectKind projectKind = project.ProjectProperties.ProjectKind;
      if (projectKind == ProjectKind.PHYSICAL || ProjectUtil.IsProjectFromUserView(project))
      {
        if (PassAdditionalFilter(project))
        {
          return true;
        }
      }

      return false;
    }

    private static bool PassAdditionalFilter(IProject project)
    {
      // With no project file, only physical projects pass; otherwise a .shproj file is rejected,
      // whatever the case of its extension.
      if (null == project.ProjectFile)
      {
        return project.ProjectProperties.ProjectKind == ProjectKind.PHYSICAL;
      }

      // Skip shared projects
      string extensionNoDot = project.ProjectFileLocation.ExtensionNoDot;
      return !string.Equals(extensionNoDot, "shproj", System.StringComparison.OrdinalIgnoreCase);
    }
  }
}
