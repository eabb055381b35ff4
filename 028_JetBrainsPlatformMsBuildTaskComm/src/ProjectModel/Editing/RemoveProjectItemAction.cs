/*
 * Deletes an item from an MSBuild project, either from the project's own file or from every loaded
 * copy of an imported file, then brings the evaluation up to date.
 */
using System.Linq;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using JetBrains.Platform.MsBuildModel;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel.Editing
{
    public class RemoveProjectItemAction : ProjectItemIdVisitor
    {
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
            // Evaluated, non-imported items whose unevaluated include matches exactly are removed
            // through Project.RemoveItem. Only when none match does the code fall back to the XML.
            // There an element can exist without any evaluated item, for instance when its
            // Condition is false.
            bool removeFromConstructionModel = false;

            // take ToList to avoid side effects during RemoveItem invokation
            foreach (ProjectItem item in myProject.GetItems(id.ItemType).ToList())
                if (!item.IsImported && Equals(item.UnevaluatedInclude, id.UnevaluatedInclude))
                {
                    myProject.RemoveItem(item);
                    removeFromConstructionModel = true;
                }

            if (!removeFromConstructionModel)
            {
                // take ToList to avoid side effects during RemoveItem invokation
                foreach (ProjectItemElement element in myProject.Xml.Items.ToList())
                    if (Equals(element.ItemType, id.ItemType) && Equals(element.Include, id.UnevaluatedInclude))
                        element.Parent.RemoveChild(element);

                myProject.ReevaluateIfNecessary();
            }
        }

        protected override void VisitImportedProjectItem(RdImportedProjectItemId id)
        {
            var allImports = InternalUtil.GetAllImports(myProject, id.ImportProjectFile);
            foreach (var import in allImports)
            {
                foreach (ProjectItemElement element in import.Items.ToList())
                    if (Equals(element.ItemType, id.ItemType) && Equals(element.Include, id.UnevaluatedInclude))
                        element.Parent.RemoveChild(element);
            }
            // Re-evaluation runs once after all copies are edited. Import elements are matched on
            // type and Include only, whatever their Condition.
            myProject.ReevaluateIfNecessary();
        }

        private readonly Project myProject;
        private readonly RdProjectItemId myItemId;
    }
}
