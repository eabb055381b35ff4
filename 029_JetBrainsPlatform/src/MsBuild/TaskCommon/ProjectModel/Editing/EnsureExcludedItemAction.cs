/*
 * Makes sure the project excludes an item by appending a new ItemGroup at the end of the project
 * XML. The group holds an element such as Compile with Remove set to the include, e.g.
 * Remove="a.cs".
 */
using System.Collections.Generic;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Util;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel.Editing
{
  public class EnsureExcludedItemAction : EnsureItemActionBase
  {
    public EnsureExcludedItemAction(Project project, RdProjectItemId itemId)
      : base(project, itemId)
    {
    }

    protected override void Execute(Project project, string itemType, string include, ICollection<ProjectItemElement> removedElements)
    {
      // When a matching Remove element already exists, nothing is written, so repeated calls add
      // no duplicates.
      if (CollectionUtil.IsEmpty(removedElements))
      {
        var itemGroupElement = project.Xml.CreateItemGroupElement();
        project.Xml.AppendChild(itemGroupElement);

        var projectItemElement = project.Xml.CreateItemElement(itemType);
        projectItemElement.Remove = include;
        itemGroupElement.AppendChild(projectItemElement);
      }
    }
  }
}
