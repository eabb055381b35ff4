/*
 * Undoes the exclusion of an item by deleting each Remove element the base class found for it, so
 * the item is no longer taken out of the project.
 */
using System.Collections.Generic;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Util;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel.Editing
{
  public class EnsureIncludedItemAction : EnsureItemActionBase
  {
    public EnsureIncludedItemAction(Project project, RdProjectItemId itemId)
      : base(project, itemId)
    {
    }

    protected override void Execute(Project project, string itemType, string include, ICollection<ProjectItemElement> removedElements)
    {
      foreach (var removedElement in removedElements)
      {
        var containerNode = removedElement.Parent;
        containerNode.RemoveChild(removedElement);

        // An ItemGroup left with no children is removed as well, so the XML keeps no empty groups.
        if (CollectionUtil.IsEmpty(containerNode.Children))
        {
          containerNode.Parent.RemoveChild(containerNode);
        }
      }
    }
  }
}
