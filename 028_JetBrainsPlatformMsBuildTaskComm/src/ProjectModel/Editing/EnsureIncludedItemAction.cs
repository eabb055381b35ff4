/*
 * Makes an item of the project's own file included or excluded by managing the XML item elements
 * whose Remove attribute names it. The base class collects the root file's elements of the id's
 * type whose Remove equals the id's unevaluated include. It hands that list to a subclass: the
 * included variant deletes those elements, and the excluded variant adds one only when the list is
 * empty. Ids of imported files cause no change, and neither variant re-evaluates the project.
 */
using System.Collections.Generic;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Util;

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

        protected abstract void Execute(Project project, string itemType, string include,
                                        ICollection<ProjectItemElement> removedElements);

        /// <summary>
        /// Only the root file's Items are scanned, and the type is compared with the stored id's
        /// type, which is the value VisitThisProjectItem passes. Matching is exact string equality,
        /// so Remove="foo.cs" does not match an include of Foo.cs.
        /// </summary>
        protected void ProcessRemovedItems(string itemType, string include)
        {
            List<ProjectItemElement> itemsToRemove = new List<ProjectItemElement>();
            foreach (var element in myProject.Xml.Items)
            {
                if (element.ItemType != myItemId.ItemType)
                    continue;

                if (element.Remove != include)
                    continue;

                itemsToRemove.Add(element);
            }

            Execute(myProject, itemType, include, itemsToRemove);
        }
    }


    public class EnsureIncludedItemAction : EnsureItemActionBase
    {
        public EnsureIncludedItemAction(Project project, RdProjectItemId itemId)
          : base(project, itemId)
        {
        }


        protected override void Execute(Project project, string itemType, string include,
                                        ICollection<ProjectItemElement> removedElements)
        {
            foreach (var element in removedElements)
            {
                var parent = element.Parent;
                parent.RemoveChild(element);
                // For example, a group holding only <Compile Remove="Foo.cs" /> becomes empty and
                // is then removed from its own parent. A group with other children stays.
                if (parent.Children.IsEmpty())
                    // remove empty ItemGroup
                    parent.Parent.RemoveChild(parent);
            }
        }
    }

    public class EnsureExcludedItemAction : EnsureItemActionBase
    {
        public EnsureExcludedItemAction(Project project, RdProjectItemId itemId)
          : base(project, itemId)
        {
        }


        protected override void Execute(Project project, string itemType, string include,
                                        ICollection<ProjectItemElement> removedElements)
        {
            // An existing Remove element already excludes the include, so nothing is added.
            // Otherwise, for Compile and Foo.cs, <ItemGroup><Compile Remove="Foo.cs"
            // /></ItemGroup> is appended at the end of the root file.
            if (removedElements.IsEmpty())
            {
                // we can't add exclude item to evaluated project since it will lead to project unload
                // instead we have to add it to xml project file
                var group = project.Xml.CreateItemGroupElement();
                project.Xml.AppendChild(group);
                var element = project.Xml.CreateItemElement(itemType);
                element.Remove = include;
                group.AppendChild(element);
            }
        }
    }
}
