/*
 * Changes the item type, Include and, optionally, metadata of an item identified by an
 * RdProjectItemId, and returns the id the item has afterwards. The visit method chosen by the id
 * sets myNewItemId before editing anything, so Execute returns the new id even when no matching
 * item was found. Items of this project are edited through the evaluated Project API. Imported
 * items are edited as XML elements inside each root of the import file, followed by re-evaluation.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Util;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel.Editing
{
  public class UpdateProjectItemAction : ProjectItemIdVisitor
  {
    private readonly Project myProject;
    private readonly RdProjectItemId myItemId;
    private readonly string myItemType;
    private readonly string myUnevaluatedInclude;
    private readonly Dictionary<string, string> myMetadata;

    /// <summary>
    /// Set by whichever visit method runs; Execute asserts it is not null before returning it.
    /// </summary>
    private RdProjectItemId myNewItemId;

    public UpdateProjectItemAction(Project project, RdProjectItemId itemId, string itemType, string unevaluatedInclude, Dictionary<string, string> metadata)
    {
      myProject = project;
      myItemId = itemId;
      myItemType = itemType;
      myUnevaluatedInclude = unevaluatedInclude;
      myMetadata = metadata;
    }

    public RdProjectItemId Execute()
    {
      Visit(myItemId);
      return myNewItemId.NotNull();
    }

    protected override void VisitThisProjectItem(RdThisProjectItemId id)
    {
      myNewItemId = new RdThisProjectItemId(myUnevaluatedInclude, myItemType);

      // Matching uses the old type and include from id; the loop works on a copy because renaming
      // can change which items GetItems returns.
      foreach (var projectItem in myProject.GetItems(id.ItemType).ToList())
      {
        if (projectItem.IsImported)
        {
          continue;
        }

        if (!Equals(projectItem.UnevaluatedInclude, id.UnevaluatedInclude))
        {
          continue;
        }

        projectItem.ItemType = myItemType;
        projectItem.UnevaluatedInclude = myUnevaluatedInclude;

        // A null dictionary keeps existing metadata, while a non-null one, even an empty one,
        // replaces all direct metadata. Example: {Link: x} on an item with DependentUpon and Link
        // leaves only Link=x.
        if (myMetadata != null)
        {
          foreach (var metadata in projectItem.DirectMetadata.ToList())
          {
            projectItem.RemoveMetadata(metadata.Name);
          }

          foreach (var keyValuePair in myMetadata)
          {
            projectItem.SetMetadataValue(keyValuePair.Key, keyValuePair.Value);
          }
        }
      }
    }

    protected override void VisitImportedProjectItem(RdImportedProjectItemId id)
    {
      myNewItemId = new RdImportedProjectItemId(myUnevaluatedInclude, id.ImportProjectFile, myItemType);

      var rootElements = InternalUtil.GetAllImports(myProject, id.ImportProjectFile);
      foreach (var element in rootElements)
      {
        foreach (var projectItemElement in element.Items.ToList())
        {
          if (!Equals(projectItemElement.ItemType, id.ItemType))
            continue;

          if (!Equals(projectItemElement.Include, id.UnevaluatedInclude))
            continue;

          projectItemElement.ItemType = myItemType;
          projectItemElement.Include = myUnevaluatedInclude;

          if (myMetadata != null)
          {
            // Metadata elements are the item element's children, so clearing the children drops
            // the old metadata before the new values are added.
            projectItemElement.RemoveAllChildren();
            
            foreach (var keyValuePair in myMetadata)
            {
              projectItemElement.AddMetadata(keyValuePair.Key, keyValuePair.Value);
            }
          }
        }
      }

      myProject.ReevaluateIfNecessary();
    }
  }
}
