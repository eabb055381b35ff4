/*
 * Shared flow for the include and exclude actions. Execute visits the item id. For an item of this
 * project, ProcessRemovedItems gathers every element in the project XML that has the same item
 * type and whose Remove value equals the include, then hands that list to the subclass's Execute.
 * Imported items are left untouched.
 */
using System.Collections.Generic;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using JetBrains.Platform.MsBuildModel;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel.Editing
{
  public abstract class EnsureItemActionBase : ProjectItemIdVisitor
  {
    private readonly Project myProject;
    private readonly RdProjectItemId myItemId;

    protected EnsureItemActionBase(Project project, RdProjectItemId itemId)
    {
      myProject = project;
      myItemId = itemId;
    }

    public void Execute()
    {
      Visit(myItemId);
    }

    protected override void VisitThisProjectItem(RdThisProjectItemId id)
    {
      ProcessRemovedItems(id.ItemType, id.UnevaluatedInclude);
    }

    protected override void VisitImportedProjectItem(RdImportedProjectItemId id)
    {
    }

    protected void ProcessRemovedItems(string itemType, string include)
    {
      // Collected into a separate list first, so subclasses can detach elements without altering
      // Xml.Items while it is being enumerated.
      var removedElements = new List<ProjectItemElement>();

      foreach (var projectItemElement in myProject.Xml.Items)
      {
        // Exact string equality: "a.cs" and "A.cs" count as different, and a Remove using
        // wildcards matches only the same text.
        if (projectItemElement.ItemType == myItemId.ItemType && projectItemElement.Remove == include)
        {
          removedElements.Add(projectItemElement);
        }
      }

      Execute(myProject, itemType, include, removedElements);
    }

    protected abstract void Execute(Project project, string itemType, string include, ICollection<ProjectItemElement> removedElements);
  }
}
