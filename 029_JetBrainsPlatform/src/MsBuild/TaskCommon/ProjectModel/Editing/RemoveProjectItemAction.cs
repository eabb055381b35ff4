/*
 * Deletes an item identified by an RdProjectItemId from an MSBuild project. For an item of this
 * project, it first removes matching evaluated items that are not imported. Only if none matched
 * does it fall back to deleting raw XML elements with the same type and Include. For an imported
 * item, it deletes matching elements from each root element of the given import file, then
 * re-evaluates so the evaluated model reflects the XML edits.
 */
using System.Linq;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using JetBrains.Platform.MsBuildModel;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel.Editing
{
  public class RemoveProjectItemAction : ProjectItemIdVisitor
  {
    private readonly Project myProject;
    private readonly RdProjectItemId myItemId;

    public RemoveProjectItemAction(Project project, RdProjectItemId itemId)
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
      var removed = false;

      // ToList copies the items because RemoveItem changes the collection being looped over.
      foreach (var projectItem in myProject.GetItems(id.ItemType).ToList())
      {
        if (projectItem.IsImported)
        {
          continue;
        }

        // The comparison uses the unevaluated text, so an item written as $(Dir)\a.cs matches only
        // that exact string.
        if (!Equals(projectItem.UnevaluatedInclude, id.UnevaluatedInclude))
        {
          continue;
        }

        myProject.RemoveItem(projectItem);
        removed = true;
      }

      // The fallback reaches elements that produced no evaluated item, such as one whose Condition
      // is false in the current evaluation.
      if (!removed)
      {
        foreach (var projectItemElement in myProject.Xml.Items.ToList())
        {
          if (!Equals(projectItemElement.ItemType, id.ItemType))
            continue;

          if (!Equals(projectItemElement.Include, id.UnevaluatedInclude))
            continue;

          projectItemElement.Parent.RemoveChild(projectItemElement);
        }

        myProject.ReevaluateIfNecessary();
      }
    }

    protected override void VisitImportedProjectItem(RdImportedProjectItemId id)
    {
      var rootElements = InternalUtil.GetAllImports(myProject, id.ImportProjectFile);
      foreach (var element in rootElements)
      {
        foreach (var projectItemElement in element.Items.ToList())
        {
          if (!Equals(projectItemElement.ItemType, id.ItemType))
            continue;

          if (!Equals(projectItemElement.Include, id.UnevaluatedInclude))
            continue;

          projectItemElement.Parent.RemoveChild(projectItemElement);
        }
      }

      myProject.ReevaluateIfNecessary();
    }
  }
}
