/*
 * Switches how the current type dependency diagram groups its nodes. Three checkable actions each
 * set one fixed grouping, and their shared base reads the diagram descriptor from the data
 * context. The base checks an action when the descriptor's current GroupingId matches its own, and
 * on execute it stores that grouping and refreshes. The submenu group action cycles through the
 * three groupings when invoked and shows the icon of the current one. Every action does nothing,
 * and Update returns false, when the context's diagram is not a TypeDependenciesDiagramDescriptor.
 */
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.Diagramming.DiagramsAPI.GraphGrouping;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.ActionsRevised;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.Icons.Special.ThemedIcons;
using JetBrains.ReSharper.Features.Diagramming.Resources;

namespace JetBrains.ReSharper.Features.Diagramming.Types.Actions
{
    [Action("Do Not Group", Icon = typeof (FeaturesDiagrammingThemedIcons.GroupingNone), Id = 9718)]
    public class TypeDependenciesNoGroupingAction : TypeDependenciesGroupingBase
    {
        protected override GroupingId GroupingId
        {
            get { return ArchitectureGroupings.None; }
        }
    }

    [Action("Group by Project Structure", Icon = typeof (FeaturesDiagrammingThemedIcons.GroupingFolder), Id = 5421)]
    public class TypeDependenciesProjectStructureGroupingAction : TypeDependenciesGroupingBase
    {
        protected override GroupingId GroupingId
        {
            get { return ArchitectureGroupings.ProjectStructure; }
        }
    }

    [Action("Group by Namespace", Icon = typeof (FeaturesDiagrammingThemedIcons.GroupingNamespace), Id = 9053)]
    public class TypeDependenciesNamespaceGroupingAction : TypeDependenciesGroupingBase
    {
        protected override GroupingId GroupingId
        {
            get { return ArchitectureGroupings.Namespaces; }
        }
    }

    public abstract class TypeDependenciesGroupingBase : ICheckableAction
    {
        /// <summary>
        /// The grouping that a concrete action applies and compares against for its checked state.
        /// </summary>
        protected abstract GroupingId GroupingId { get; }

        /// <summary>
        /// Visibility is always set to true. The result and the checked state depend on whether a
        /// type dependency diagram is in the context.
        /// </summary>
        public bool Update(IDataContext context, CheckedActionPresentation presentation)
        {
            presentation.Visible = true;

            TypeDependenciesDiagramDescriptor typeDependenciesDiagramDescriptor =
                context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as
                    TypeDependenciesDiagramDescriptor;
            if (typeDependenciesDiagramDescriptor == null)
            {
                presentation.Checked = false;
                return false;
            }

            // Exactly one of the three actions matches a given GroupingId, so at most one menu
            // item is checked.
            presentation.Checked = typeDependenciesDiagramDescriptor.GroupingId == GroupingId;
            return true;
        }

        public void Execute(IDataContext context)
        {
            TypeDependenciesDiagramDescriptor typeDependenciesDiagramDescriptor =
                context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as
                    TypeDependenciesDiagramDescriptor;
            if (typeDependenciesDiagramDescriptor == null)
                return;
            // GroupingId must be set before FullRefresh so that the refresh rebuilds the diagram
            // with the new grouping.
            typeDependenciesDiagramDescriptor.GroupingId = GroupingId;
            typeDependenciesDiagramDescriptor.FullRefresh();
        }
    }

    [ActionGroup("TypeDependenciesGrouping", ActionGroupInsertStyles.Submenu, Text = "Grouping...",
      Icon = typeof (SpecialThemedIcons.Placeholder), Id = 1124)]
    public class TypeDependenciesGroupingActionGroup : ICheckableAction
    {
        /// <summary>
        /// Lists the three grouping actions as parameters, and the body is empty.
        /// </summary>
        public TypeDependenciesGroupingActionGroup(
            TypeDependenciesNoGroupingAction noGrouping,
            TypeDependenciesProjectStructureGroupingAction projectStructureGrouping,
            TypeDependenciesNamespaceGroupingAction nsGroupingAction)
        {
        }

        public bool Update(IDataContext context, CheckedActionPresentation presentation)
        {
            presentation.Visible = true;

            TypeDependenciesDiagramDescriptor typeDependenciesDiagramDescriptor =
                context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as
                    TypeDependenciesDiagramDescriptor;
            if (typeDependenciesDiagramDescriptor == null)
            {
                presentation.Checked = false;
                return false;
            }

            // Picks the icon that matches the current grouping. Any other GroupingId gets the
            // placeholder icon.
            if (typeDependenciesDiagramDescriptor.GroupingId == ArchitectureGroupings.None)
                presentation.Image = FeaturesDiagrammingThemedIcons.GroupingNone.Id;
            else if (typeDependenciesDiagramDescriptor.GroupingId ==
                     ArchitectureGroupings.ProjectStructure)
                presentation.Image = FeaturesDiagrammingThemedIcons.GroupingFolder.Id;
            else if (typeDependenciesDiagramDescriptor.GroupingId == ArchitectureGroupings.Namespaces)
                presentation.Image = FeaturesDiagrammingThemedIcons.GroupingNamespace.Id;
            else
                presentation.Image = SpecialThemedIcons.Placeholder.Id;

            return true;
        }

        public void Execute(IDataContext context)
        {
            TypeDependenciesDiagramDescriptor typeDependenciesDiagramDescriptor =
                context.GetData(DefaultPlatformGraphViewer.DiagramDescriptor) as
                    TypeDependenciesDiagramDescriptor;
            if (typeDependenciesDiagramDescriptor == null)
                return;

            // Reads the current grouping and stores the next one, then refreshes fully, in the
            // same order as the single-grouping actions.
            var grouping = typeDependenciesDiagramDescriptor.GroupingId;
            typeDependenciesDiagramDescriptor.GroupingId = GetNext(grouping);
            typeDependenciesDiagramDescriptor.FullRefresh();
        }

        /// <summary>
        /// Cycles None to ProjectStructure, then to Namespaces, then back to None. For example, two
        /// executions starting from None end at Namespaces. Any unrecognised grouping moves to
        /// None.
        /// </summary>
        private GroupingId GetNext(GroupingId currentGrouping)
        {
            if (currentGrouping == ArchitectureGroupings.None)
                return ArchitectureGroupings.ProjectStructure;
            if (currentGrouping == ArchitectureGroupings.ProjectStructure)
                return ArchitectureGroupings.Namespaces;
            if (currentGrouping == ArchitectureGroupings.Namespaces)
                return ArchitectureGroupings.None;
            return ArchitectureGroupings.None;
        }
    }
}
