/*
 * Adds one item, described by an RdProjectItemId, to an MSBuild project and returns that same id.
 * Execute dispatches through the visitor base. An item of this project goes into the main project.
 * An imported item is added to each root element that InternalUtil.GetAllImports returns for the
 * id's import file. When a condition is given, the item is written through the XML model so the
 * condition can be set, and the project is re-evaluated afterwards.
 */
using System.Collections.Generic;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using JetBrains.Platform.MsBuildModel;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel.Editing
{
  public class AddProjectItemAction : ProjectItemIdVisitor
  {
    private readonly Project myProject;
    private readonly RdProjectItemId myItemId;
    private readonly string myCondition;
    private readonly Dictionary<string, string> myMetadata;

    public AddProjectItemAction(Project project, RdProjectItemId itemId, string condition, Dictionary<string, string> metadata)
    {
      myProject = project;
      myItemId = itemId;
      myCondition = condition;
      myMetadata = metadata;
    }

    public RdProjectItemId Execute()
    {
      Visit(myItemId);
      return myItemId;
    }

    protected override void VisitThisProjectItem(RdThisProjectItemId id)
    {
      if (myCondition == null)
      {
        // Without a condition, the evaluated Project API adds the item and keeps its item list
        // current by itself.
        myProject.AddItem(id.ItemType, id.UnevaluatedInclude, myMetadata);
      }
      else
      {
        var projectItemElement = myProject.Xml.AddItem(id.ItemType, id.UnevaluatedInclude, myMetadata);
        projectItemElement.Condition = myCondition;
        // Edits made through Xml bypass the evaluated item list, so re-evaluation brings GetItems
        // in line with the new element.
        myProject.ReevaluateIfNecessary();
      }
    }

    protected override void VisitImportedProjectItem(RdImportedProjectItemId id)
    {
      var rootElements = InternalUtil.GetAllImports(myProject, id.ImportProjectFile);
      foreach (var element in rootElements)
      {
        var projectItemElement = element.AddItem(id.ItemType, id.UnevaluatedInclude, myMetadata);
        projectItemElement.Condition = myCondition;
      }

      myProject.ReevaluateIfNecessary();
    }
  }
}
