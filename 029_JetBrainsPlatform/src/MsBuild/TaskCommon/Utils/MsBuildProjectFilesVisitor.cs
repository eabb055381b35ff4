/*
 * Base for searches over the XML of a project and its evaluated imports, which collect their
 * results into one shared set.
 */
using System.Collections.Generic;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;

namespace JetBrains.Platform.MsBuild.TaskCommon.Utils
{
  /// <summary>
  /// Visitor for MsBuild Project model
  /// </summary>
  public abstract class MsBuildProjectFilesVisitor<T>
  {
    protected abstract void VisitInternal(ProjectRootElement element, bool isImported, HashSet<T> result);

    public ICollection<T> Visit(Project project)
    {
      var result = new HashSet<T>();
      // The project's own XML comes first with isImported false, then each import with true; equal
      // results from different files collapse in the set.
      VisitInternal(project.Xml, false, result);

      foreach (var import in project.Imports)
      {
        VisitInternal(import.ImportedProject, true, result);
      }

      return result;
    }
  }
}
