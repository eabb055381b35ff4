/*
 * Shows the solution's user-visible projects as an occurrence browser tree and ties that tree to
 * an architecture graph. The project list is built at construction and again whenever the graph
 * descriptor's rebind signal fires, and the tree is then rebuilt. Checked projects are changed
 * through an undoable graph action, while SetCheckedProjectsCore stores the list, refreshes
 * grouping, stops coupling work, requests a rescan and can raise CheckedProjectsChange.
 * BindToUserInput turns the checked projects and the graph options into input settings, builds a
 * view model, diffs it against the current view graph and sends the diff to the yFiles wrapper for
 * an incremental layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.Settings;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.TreeModels;
using JetBrains.DataFlow;
using JetBrains.Diagramming.DefaultImpl;
using JetBrains.IDE;
using JetBrains.IDE.TreeBrowser;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.DataContext;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.ReSharper.Feature.Services.Tree;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Graph;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Graph.GraphActions;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Util;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Grouping;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Utils;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Text;
using JetBrains.Util;
using JetBrains.Util.Extension;
using JetBrains.Util.Logging;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Toolbox
{
    public class ArchitectureToolboxDescriptor : OccurrenceBrowserDescriptor
    {

        private readonly ArchitectureGraphDescriptor myGraphDescriptor;

        /// <summary>
        /// The list is held by reference: the setter, SetCheckedProjectsCore and GetCheckedProjects
        /// all store or hand out the caller's list without copying it.
        /// </summary>
        private List<IProject> myCheckedProjects = new List<IProject>();
        /// <summary>
        /// Carries the newly checked list, and is fired only when SetCheckedProjectsCore gets
        /// fireEvent set to true.
        /// </summary>
        internal readonly ISignal<IList<IProject>> CheckedProjectsChange;

        private IdentifierMatcher myMatcher;
        private IShellLocks myLocks;


        public ArchitectureToolboxDescriptor(ArchitectureGraphDescriptor graphDescriptor, ISolution solution) : base(solution)
        {
            myGraphDescriptor = graphDescriptor;
            // Only projects that pass IsProjectFromUserView are listed, and each one becomes a
            // ProjectItemOccurrence.
            var projects = solution.GetAllProjects().Where(project => project.IsProjectFromUserView()).ToList();
            var occurrences = projects.Select(project => (IOccurrence)new ProjectItemOccurrence(project));
            var lifetime = solution.GetLifetime();
            // The signal lives as long as the solution, not as long as this descriptor.
            CheckedProjectsChange = new Signal<IList<IProject>>(lifetime, "Architecture descriptor model change signal");
            
            // The subscription ends with this descriptor's lifetime, so rebinds stop once the
            // browser is closed.
            graphDescriptor.RebindEvent.Outgoing.Advise(myLifetime, Rebind);
            
            SetResults(occurrences.ToList());
            myLocks = JetBrains.ReSharper.Resources.Shell.Shell.Instance.Locks;
        }

        /// <summary>
        /// With projects named A and B this returns "A and other"; an empty array returns
        /// "Unresolved scope".
        /// </summary>
        private static string GetName(IProjectModelElement[] selectedProjects)
        {
            var first = selectedProjects.FirstOrDefault();
            if (first != null)
            {
                if (selectedProjects.Length > 1)
                    return $"{first.Name} and other";
                return first.Name;
            }
            return "Unresolved scope";
        }

        private void Rebind()
        {
            List<IProject> projects;
            IEnumerable<IOccurrence> occurrences;
            // The read lock covers the project enumeration, and ToList forces the deferred Select
            // inside it so no project-model access happens after the lock is released.
            using (ReadLockCookie.Create())
            {
                projects = mySolution.GetAllProjects().Where(project => project.IsProjectFromUserView()).ToList();
                occurrences = projects.Select(project => (IOccurrence) new ProjectItemOccurrence((IProject) project));
                SetResults(occurrences.ToList());
            }
            // The tree rebuild is requested only after the lock has been released.
            RequestUpdate(UpdateKind.RebuildTree);
        }

        protected override int DefaultGroupingIndex
        {
            get
            {
                // Reads through the solution's data context, while the setter writes through an
                // application-wide transient binding.
                return JetBrains.ReSharper.Resources.Shell.Shell.Instance.GetComponent<ISettingsStore>()
                    .GetValue(mySolution.ToDataContext(), (DiagramSettings s) => s.GroupingIndex);
            }
            set
            {
                var settingsStore = JetBrains.ReSharper.Resources.Shell.Shell.Instance.GetComponent<ISettingsStore>().BindToContextTransient(ContextRange.ApplicationWide);
                settingsStore.SetValue<DiagramSettings, int>(s => s.GroupingIndex, value);
            }
        }


        public override TreeModel Model
        {
            get
            {
                // Exactly one section is expected; its model is returned, or null if there are no
                // sections.
                Logger.Assert(OccurrenceSections.Count == 1, "OccurrenceSections.Count == 1");
                return OccurrenceSections.Select(section => section.Model).FirstOrDefault();
            }
        }

        public override string ActionBarID => "ArchitectureToolbar";

        protected override void GroupChangeCommitted(object sender, EventArgs e)
        {
            base.GroupChangeCommitted(sender, e);
            // Runs after the base class commits the new grouping, so the graph regroups using the
            // updated choice.
            GraphDescriptor.RefreshGroupingEvent.FireIncoming();
        }

        public override string ContextMenuID => "GraphContextMenu";

        public ArchitectureGraphDescriptor GraphDescriptor => myGraphDescriptor;

        internal void BindToUserInput()
        {
            var userInput = GetUserInput(myCheckedProjects);
            var manager = mySolution.GetComponent<IArchitectureGraphManager>();
            // The node count is taken before the wrapper gets the new view model, and is passed to
            // the incremental layout.
            var oldSize = GraphDescriptor.ViewGraph.Nodes.Count;
            var viewModel = manager.GetViewModel(GraphDescriptor.PersistentGraph, userInput);
            // The diff compares the graph now on screen with the newly built view model, so only
            // the changed parts are updated and laid out again.
            var diff = ProjectModelGraphUtils.GetDiff(GraphDescriptor.ViewGraph, viewModel);

            var wrapper = GraphDescriptor.ArchitectureYFilesWrapper;
            wrapper.ViewModelGraph = viewModel;
            wrapper.UpdateYFilesGraph(diff, GraphDescriptor.CouplingCalculationEnabled);
            wrapper.QueueIncrementalLayout(diff, oldSize);
        }

        protected virtual GraphInputSettings GetUserInput(List<IProject> scope)
        {
            var activeGrouping = ActiveGrouping as ArchitectureGrouping;
            
            // Falls back to solution-folder grouping when there is no active grouping or it is not
            // an ArchitectureGrouping.
            var grouping = ArchitectureGroupings.SolutionFolders;
            if (activeGrouping != null)
            {
                grouping = activeGrouping.GroupingId;
            }

            // scope.ToList() copies the list, so later edits to the checked list do not change
            // these settings.
            return new GraphInputSettings(scope.ToList(), GraphDescriptor.IncludeTransitive, grouping, GraphDescriptor.ShowDiff, GraphDescriptor.ShowPossiblePaths, false);

        }
        /// <summary>
        /// The matcher is reused while the filter text stays the same, and is replaced as soon as
        /// the text differs.
        /// </summary>
        private IdentifierMatcher GetOrCreateMatcher(string text)
        {
            if (myMatcher != null && myMatcher.Filter == text)
                return myMatcher;
            myMatcher = new IdentifierMatcher(text);
            return myMatcher;
        }
        
        /// <summary>
        /// Quick search is turned off, and QuickSearchMatches returns false for every node.
        /// </summary>
        public override bool QuickSearchSupported => false;
        
        public override bool QuickSearchMatches(TreeModelNode modelNode, string quickSearchText)
        {
            return false;
        }

        public List<IProject> CheckedProjects
        {
            get => myCheckedProjects;
            set => myCheckedProjects = value;
        }

        public void CheckProjects(List<IProject> value, bool fireEvent = true)
        {
            // The action is given both the new list and the current one, and UndoHelper runs it
            // and pushes it onto the undo stack.
            var action = new CheckProjectsGraphAction(value, myCheckedProjects, this, fireEvent);
            GraphDescriptor.UndoHelper.DoActionAndPush(action);
        }

        internal void SetCheckedProjectsCore(List<IProject> modules, bool fireEvent = true)
        {
            myCheckedProjects = modules;
            // Regrouping is requested first, then coupling work is stopped before the rescan is
            // fired, and listeners are notified last with the stored list.
            GraphDescriptor.RefreshGroupingEvent.FireIncoming();
            GraphDescriptor.CouplingHelper.Stop();
            GraphDescriptor.RescanEvent.FireIncoming();
            if (fireEvent)
                CheckedProjectsChange.Fire(myCheckedProjects);
        }

        public List<IProject> GetCheckedProjects()
        {
            return myCheckedProjects;
        }

        public void CheckSelectedProjects(ICollection<IProject> projects)
        {
            // The work is tied to the solution's lifetime and is either run straight away or
            // queued by the shell locks.
            JetBrains.ReSharper.Resources.Shell.Shell.Instance.Locks.ExecuteOrQueueEx(mySolution.GetLifetime(), "Check selected items",
                () =>
                {
                    JetHashSet<IDiagramGraphNode> selectedElements;
                    using (ReadLockCookie.Create())
                    {
                        // The selected leaf nodes are captured before checking, because checking
                        // fires a rescan.
                        selectedElements = GraphDescriptor.ArchitectureYFilesWrapper.GetSelectedLeafNodes().ToHashSet();

                        // Nodes that map to no module are dropped by SelectNotNull.
                        var lastAssemblies =
                            selectedElements.SelectNotNull(node =>
                                node.TryGetModuleFromElement(mySolution)).ToList();
                        CheckProjects(lastAssemblies);

                        // Selects the nodes captured before the check once more after
                        // CheckProjects has run.
                        GraphDescriptor.ArchitectureYFilesWrapper.Select(selectedElements);
                    }
                });
        }

        public override bool Navigate(TreeModelNode node, PopupWindowContextSource windowContext, bool transferFocus, TabOptions options = TabOptions.Default)
        {
            // Only project occurrences that have an element in the current view graph are handled
            // here; that element gets selected and true is returned.
            var item = node.DataValue as ProjectItemOccurrence;

            var module = item?.ProjectItem;
            if (module != null)
            {
                var element = GraphDescriptor.ViewGraph.TryGetGraphElement(module);
                if (element != null)
                {
                    GraphDescriptor.ArchitectureYFilesWrapper.Select(new[] {element});
                    return true;
                }
            }
            // Any other node, or a project that has no graph element, falls back to the base
            // navigation.
            return base.Navigate(node, windowContext, transferFocus, options);
        }

        protected internal virtual void RebindToSolution(ISolution solution)
        {
            // Rebinding is left entirely to the graph descriptor.
            GraphDescriptor.RebindToSolution(solution);
        }
    }
}
