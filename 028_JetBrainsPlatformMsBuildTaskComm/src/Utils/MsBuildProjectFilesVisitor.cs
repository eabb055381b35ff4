/*
 * Base class for collecting results from a project and the files it imports. Visit calls
 * VisitInternal once for the main project file and then once for each import. Every call adds to
 * the same set, so duplicate results are dropped.
 */
using System.Collections.Generic;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;

namespace JetBrains.Platform.MsBuild.TaskCommon.Utils
{
  public abstract class MsBuildProjectFilesVisitor<T>
  {
    public ICollection<T> Visit(Project project)
    {
      var result = new HashSet<T>();
      // The main file is visited first and marked as not imported. Each import that follows is
      // marked as imported.
      VisitInternal(project.Xml, false, result);
      foreach (var import in project.Imports)
        VisitInternal(import.ImportedProject, true, result);
      return result;
    }

    protected abstract void VisitInternal(ProjectRootElement element, bool isImported, HashSet<T> result);
  }
}
