/*
 * Renames an item, optionally replaces its metadata, and returns the id under which the changed
 * item can be found. Each override first records the new id and then edits the matching items, so
 * the returned id carries the requested type and include even when nothing matched. myNewItemId is
 * set only in the two overrides, so any other id kind leaves it null for Assertion.NotNull.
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
            return Assertion.NotNull(myNewItemId);
        }

        protected override void VisitThisProjectItem(RdThisProjectItemId id)
        {
            myNewItemId = new RdThisProjectItemId(myUnevaluatedInclude, myItemType);
            // take ToList to avoid side effects during SetItemMetadata invokation
            foreach (var item in myProject.GetItems(id.ItemType).ToList())
            {
                if (item.IsImported)
                    continue;
                if (!Equals(item.UnevaluatedInclude, id.UnevaluatedInclude))
                    continue;

                // Setting ItemType and UnevaluatedInclude on an evaluated item edits its XML
                // element through the MSBuild evaluation API. This path makes no
                // ReevaluateIfNecessary call.
                item.ItemType = myItemType;
                item.UnevaluatedInclude = myUnevaluatedInclude;

                // A null metadata map keeps the existing metadata, while a non-null map replaces
                // it completely. So an empty map clears every direct metadata entry, and a map
                // holding only Link = a.cs leaves Link as the sole entry.
                if (myMetadata != null)
                {
                    // item.Metadata is dynamically changed so take ToList to avoid side effects
                    var metadataToRemove = item.DirectMetadata.ToList();
                    foreach (var toRemove in metadataToRemove)
                        item.RemoveMetadata(toRemove.Name);

                    foreach (var pair in myMetadata)
                        item.SetMetadataValue(pair.Key, pair.Value);
                }
            }
        }

        protected override void VisitImportedProjectItem(RdImportedProjectItemId id)
        {
            myNewItemId = new RdImportedProjectItemId(myUnevaluatedInclude, id.ImportProjectFile, myItemType);
            var allImports = InternalUtil.GetAllImports(myProject, id.ImportProjectFile);
            foreach (var import in allImports)
            {
                foreach (var element in import.Items.ToList())
                {
                    if (Equals(element.ItemType, id.ItemType) && Equals(element.Include, id.UnevaluatedInclude))
                    {
                        element.ItemType = myItemType;
                        element.Include = myUnevaluatedInclude;

                        if (myMetadata != null)
                        {
                            // An item element's children are its metadata elements, so clearing
                            // them before adding the new pairs applies the same replace-all rule
                            // as for this project's items.
                            element.RemoveAllChildren();
                            foreach (var p in myMetadata)
                                element.AddMetadata(p.Key, p.Value);
                        }
                    }
                }
            }
            // One re-evaluation covers the edits to all copies of the import.
            myProject.ReevaluateIfNecessary();
        }

        private readonly Project myProject;
        private readonly RdProjectItemId myItemId;
        private readonly string myItemType;
        private readonly string myUnevaluatedInclude;
        private readonly Dictionary<string, string> myMetadata;

        private RdProjectItemId myNewItemId;
    }
}
