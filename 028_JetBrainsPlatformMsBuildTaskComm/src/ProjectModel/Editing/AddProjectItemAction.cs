/*
 * Adds one item to an MSBuild project, either in the project's own file or in every loaded copy of
 * an imported file, and returns the id it was given unchanged. Execute passes the stored id to the
 * inherited Visit, and the matching override makes the edit with the constructor's condition and
 * metadata.
 */
using System.Collections.Generic;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using JetBrains.Platform.MsBuildModel;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel.Editing
{
    public class AddProjectItemAction : ProjectItemIdVisitor
    {
        public AddProjectItemAction(Project project, RdProjectItemId itemId, string condition,
                                    Dictionary<string, string> metadata)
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
            // Without a condition, the evaluated project's AddItem updates the XML and the
            // evaluation together. With a condition, the element is written straight to the XML so
            // that Condition can be set, and this then needs an explicit ReevaluateIfNecessary.
            if (myCondition == null)
                myProject.AddItem(id.ItemType, id.UnevaluatedInclude, myMetadata);
            else
            {
                var element = myProject.Xml.AddItem(id.ItemType, id.UnevaluatedInclude, myMetadata);
                element.Condition = myCondition;
                myProject.ReevaluateIfNecessary();
            }
        }

        protected override void VisitImportedProjectItem(RdImportedProjectItemId id)
        {
            var allImports = InternalUtil.GetAllImports(myProject, id.ImportProjectFile);
            foreach (var import in allImports)
            {
                // Every copy of the import gets its own element, and re-evaluation runs once after
                // the loop.
                var element = import.AddItem(id.ItemType, id.UnevaluatedInclude, myMetadata);
                element.Condition = myCondition;
            }
            myProject.ReevaluateIfNecessary();
        }

        private readonly Project myProject;
        private readonly RdProjectItemId myItemId;
        private readonly string myCondition;
        private readonly Dictionary<string, string> myMetadata;
    }
}
