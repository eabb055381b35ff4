/*
 * Dispatches an RdProjectItemId to one of three abstract handlers chosen by its runtime type, so
 * subclasses can compute a result of type T for each kind of id.
 */
using JetBrains.Platform.MsBuildModel;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel
{
  public abstract class ProjectItemIdVisitor<T>
  {
    protected abstract T VisitThisProjectItem(RdThisProjectItemId id);
    protected abstract T VisitImportedProjectItem(RdImportedProjectItemId id);
    protected abstract T VisitEvaluatedProjectItem(RdEvaluatedProjectItemId id);

    /// <summary>
    /// Types are tried in order: this project, then imported, then evaluated. Any other subtype
    /// throws an ArgumentException that names the type, and a null id fails every cast and then
    /// throws when GetType is called.
    /// </summary>
    protected T Visit(RdProjectItemId id)
    {
      var thisProjectItemId = id as RdThisProjectItemId;
      if (thisProjectItemId != null)
        return VisitThisProjectItem(thisProjectItemId);
      var importedProjectItemId = id as RdImportedProjectItemId;
      if (importedProjectItemId != null)
        return VisitImportedProjectItem(importedProjectItemId);
      var evaluatedProjectItemId = id as RdEvaluatedProjectItemId;
      if (evaluatedProjectItemId != null)
        return VisitEvaluatedProjectItem(evaluatedProjectItemId);
      throw new System.ArgumentException("Unknown projectItemId " + id.GetType().Name);
    }
  }  
}
