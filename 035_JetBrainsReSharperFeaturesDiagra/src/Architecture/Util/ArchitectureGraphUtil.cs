/*
 * Turns diagram selections and project-model elements into lists of projects for the architecture
 * diagram. A selection is read through the diagram's selected leaf nodes. Element lists go through
 * SimpleProjectsVisitor, which collects the projects nested inside them.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Application.Util;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Graph;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Util
{
  public static class ArchitectureGraphUtil
  {
    public static List<IProject> GetProjectsFromSelection(
      ArchitectureGraphDescriptor descriptor,
      ISolution solution)
    {
      // Only leaf nodes are considered, and nodes that are not project nodes or no longer resolve
      // to a project in this solution are skipped.
      var selectedNodes = descriptor.ArchitectureYFilesWrapper.GetSelectedLeafNodes();

      var res = new List<IProject>();
      foreach (var selectedElement in selectedNodes)
      {
        var archProjectNode = selectedElement as IArchitectureProjectNode;
        if (archProjectNode != null)
        {
          var project = archProjectNode.GetElement(solution) as IProject;
          if (project != null)
            res.Add(project);
        }
      }

      return res;
    }

    public static List<IProject> GetAllProjectsInside(this ArchitectureGraphDescriptor descriptor, ISolution solution, IEnumerable<IProjectModelElement> elements)
    {
      // Once any input is a solution folder, the result is limited to projects shown on the
      // diagram. For example, selecting a folder holding P1 and P2, with only P1 on the diagram,
      // yields just P1.
      var withFolders = false;
      var visitor = new SimpleProjectsVisitor();
      foreach (var element in elements)
      {
        if (element is IProject && ((IProject) element).ProjectProperties.ProjectKind ==
            ProjectKind.SOLUTION_FOLDER_PRJ_KIND)
          withFolders = true;
        element.Accept(visitor);
      }

      if (!withFolders)
        return visitor.Results.ToList();

      return visitor.Results.Where(project => descriptor.ViewGraph.TryGetGraphElement(project) != null).ToList();
    }

    public static List<IProject> GetAllProjectsInside(this ISolution solution, IEnumerable<IProjectModelElement> elements)
    {
      var visitor = new SimpleProjectsVisitor();
      foreach (var element in elements)
      {
        element.Accept(visitor);
      }

      return visitor.Results.ToList();
    }
  }
}
