/*
 * Two abstract visitors dispatch an RdProjectItemId to a handler chosen by its runtime type:
 * this-project, imported or evaluated item ids. The non-generic form returns nothing and by
 * default refuses evaluated items. The generic form returns a T and makes subclasses handle all
 * three kinds. Any other id type raises ArgumentException.
 */
using System;
using JetBrains.Platform.MsBuildModel;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel
{
  /// <summary> Visitor for <see cref="RdProjectItemId"/> types </summary>
  public abstract class ProjectItemIdVisitor
  {
    /// <summary> Visit function </summary>
    protected void Visit(RdProjectItemId id)
    {
      // A null id fails every type test and then throws NullReferenceException when building the
      // error message.
      if(id is RdThisProjectItemId)
        VisitThisProjectItem((RdThisProjectItemId)id);
      else if(id is RdImportedProjectItemId)
        VisitImportedProjectItem((RdImportedProjectItemId) id);
      else if(id is RdEvaluatedProjectItemId)
        VisitEvaluatedProjectItem((RdEvaluatedProjectItemId) id);
      else
        throw new ArgumentException("Unknown projectItemId " + id.GetType().Name);
    }

    /// <summary> Throws exception by default </summary>
    protected virtual void VisitEvaluatedProjectItem(RdEvaluatedProjectItemId id)
    {
      // Override this to accept evaluated items; otherwise visiting one always throws.
      throw new System.InvalidOperationException("Can't change an evaludated item");
    }

    protected abstract void VisitThisProjectItem(RdThisProjectItemId id);
    protected abstract void VisitImportedProjectItem(RdImportedProjectItemId id);
  }

  /// <summary> Visitor for <see cref="RdProjectItemId"/> types </summary>
  public abstract class ProjectItemIdVisitor<T>
  {
    /// <summary> Visit function </summary>
    protected T Visit(RdProjectItemId id)
    {
      if(id is RdThisProjectItemId)
        return VisitThisProjectItem((RdThisProjectItemId)id);
      if(id is RdImportedProjectItemId)
        return VisitImportedProjectItem((RdImportedProjectItemId) id);
      if(id is RdEvaluatedProjectItemId)
        return VisitEvaluatedProjectItem((RdEvaluatedProjectItemId) id);
      throw new ArgumentException("Unknown projectItemId " + id.GetType().Name);
    }

    protected abstract T VisitThisProjectItem(RdThisProjectItemId id);
    protected abstract T VisitImportedProjectItem(RdImportedProjectItemId id);
    protected abstract T VisitEvaluatedProjectItem(RdEvaluatedProjectItemId id);
  }
}
