/*
 * Dispatches a project item id to a per-kind handler by its runtime type. Subclasses must handle
 * ids from this project and from imports, while ids built only from evaluated values throw by
 * default unless overridden.
 */
using System;
using JetBrains.Annotations;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel
{
  public abstract class ProjectItemIdVisitor
  {
    protected abstract void VisitThisProjectItem(MsBuildModel.RdThisProjectItemId id);
    protected abstract void VisitImportedProjectItem(MsBuildModel.RdImportedProjectItemId id);

    protected void Visit([NotNull] MsBuildModel.RdProjectItemId id)
    {
      // Any other id kind throws ArgumentException; a null id reaches the else branch and fails on
      // GetType.
      if (id is MsBuildModel.RdThisProjectItemId thisProjectItemId)
        VisitThisProjectItem(thisProjectItemId);
      else if (id is MsBuildModel.RdImportedProjectItemId importedProjectItemId)
        VisitImportedProjectItem(importedProjectItemId);
      else if (id is MsBuildModel.RdEvaluatedProjectItemId evaluatedProjectItemId)
        VisitEvaluatedProjectItem(evaluatedProjectItemId);
      else
        throw new ArgumentException("Unknown projectItemId " + id.GetType().Name);
    }

    protected virtual void VisitEvaluatedProjectItem(MsBuildModel.RdEvaluatedProjectItemId id)
    {
      throw new System.InvalidOperationException("Can't change an evaludated item");
    }
  }
}
