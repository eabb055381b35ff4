/*
 * A checkable tree panel for the architecture diagram toolbox, whose nodes carry occurrences and
 * whose checked project nodes form the diagram's scope. A user's check change fires a grouping
 * event delayed by 50 ms, which runs ViewStateChanged to pass GetScope to the descriptor's
 * CheckProjects. Changes coming from the descriptor side rewrite check marks. CheckItemsViewOnly
 * does this under DontChangeModelCookie, whose flag stops the change from being sent back. Ctrl+Z
 * and Ctrl+Y key-ups are forwarded to the graph descriptor's Undo and Redo.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using JetBrains.Annotations;
using JetBrains.Application.DataContext;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Application.UI.TreeBrowser;
using JetBrains.Application.UI.TreeModels;
using JetBrains.DataFlow;
using JetBrains.IDE;
using JetBrains.IDE.ResultList;
using JetBrains.IDE.TreeBrowser;
using JetBrains.Platform.UIInteractive.Ide.TreeGridBrowser;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.DataContext;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Util;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Threading;
using JetBrains.UI.DataContext;
using JetBrains.UI.Extensions.AvalonEx;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.Toolbox
{
    public class ArchitectureToolBoxPanelWPF : TreeGridBrowserPanel
    {
        /// <summary>
        /// Grouping event fired by OnNodeStateChanged, so a burst of check changes is handled by
        /// ViewStateChanged after the 50 ms grouping delay.
        /// </summary>
        [NotNull]
        private readonly GroupingEvent myViewChangedEvent;

        /// <summary>
        /// Set by DontChangeModelCookie. While true, both OnNodeStateChanged and ViewStateChanged
        /// return early, so check marks written from the model side are not pushed back into it.
        /// </summary>
        private bool myDontFireModel;

        public ArchitectureToolBoxPanelWPF([NotNull] TreeModelBrowserDescriptor descriptor, [NotNull] Lifetime lifetime,
            [NotNull] IUIApplication environment, [NotNull] IActionBarManager actionBarManager)
            : base(lifetime, descriptor, environment, actionBarManager,
                Shell.Instance.GetComponent<ResultListManager>(),
                Shell.Instance.GetComponent<IWindowsHookManager>(),
                Shell.Instance.GetComponent<IActionsAvailabilityService>())
        {
            // Nodes start unchecked, so the scope is empty until something checks them.
            IsCheckable = true;
            DefaultCheckedState = false;
            CheckedStateChanged += OnNodeStateChanged;
            // Lets actions that request PROJECT_MODEL_ELEMENTS inside this panel receive the
            // projects behind the selected tree nodes.
            this.PushHandler(lifetime, GetDataRulesEventArgs.GetDataRulesEvent, (sender, args) =>
            {
                args.DataRules.AddRule("ProjectModelElementFromArchOccurrence",
                    ProjectModelDataConstants.PROJECT_MODEL_ELEMENTS,
                    ctx => GetProjectModelElement(ctx));
            });
            this.PushHandler(lifetime, Keyboard.KeyUpEvent, KeyEventHandler);
            myViewChangedEvent =
                Shell.Instance.Locks.GroupingEvents[Rgc.Guarded].CreateEvent(lifetime, "ViewChanged",
                    TimeSpan.FromMilliseconds(50), ViewStateChanged);
            // ToolboxDescriptor is null when Controller is not an ArchitectureToolboxDescriptor,
            // and then neither subscription is made.
            if (ToolboxDescriptor != null)
            {
                // Checks exactly the project nodes found in the new collection and unchecks every
                // other node, since the predicate is false for non-project occurrences and for
                // null. This happens view-only, so the descriptor does not get its own change
                // back.
                ToolboxDescriptor.CheckedProjectsChange.Advise(lifetime, projects =>
                {
                    using (ReadLockCookie.Create())
                    {
                        CheckItemsViewOnly(
                            occurrence => occurrence is ProjectItemOccurrence projectItem &&
                                          projectItem.ProjectItem is IProject project && projects.Contains(project));
                    }
                });
                // Deleted diagram elements lead to unchecking, see UncheckDeletedItems.
                ToolboxDescriptor.GraphDescriptor.ArchitectureYFilesWrapper.ItemDeletedSignal.Advise(lifetime,
                    UncheckDeletedItems);
            }
        }

        private void KeyEventHandler(object sender, KeyEventArgs keyEventArgs)
        {
            // Only the Control bit is tested, so Ctrl+Shift+Z also triggers Undo.
            // ToolboxDescriptor is used here without a null check.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                if (keyEventArgs.Key == Key.Y)
                {
                    ToolboxDescriptor.GraphDescriptor.Redo();
                }

                if (keyEventArgs.Key == Key.Z)
                {
                    ToolboxDescriptor.GraphDescriptor.Undo();
                }
            }
        }

        private void ViewStateChanged()
        {
            // Skipped while a DontChangeModelCookie is alive, for check changes that came from the
            // model itself.
            if (myDontFireModel) return;
            using (ReadLockCookie.Create())
            {
                ToolboxDescriptor.CheckProjects(GetScope(), false);
            }
        }

        /// <summary>
        /// Data-rule callback that collects ProjectItem values from the context's tree nodes. It
        /// returns null, not an empty array, when there are no nodes or none carries a project
        /// item, so the rule supplies no data.
        /// </summary>
        private IProjectModelElement[]? GetProjectModelElement(IDataContext context)
        {
            LocalList<IProjectModelElement> result = new LocalList<IProjectModelElement>();
            var treeNodes = context.GetData(TreeModelBrowser.TREE_MODEL_NODES);
            if (treeNodes == null)
            {
                return null;
            }

            foreach (var node in treeNodes)
            {
                if (node.DataValue is ProjectItemOccurrence occurrence)
                {
                    if (occurrence.ProjectItem is {} element)
                    {
                        result.Add(element);
                    }
                }
            }

            if (!result.IsEmpty())
            {
                return result.ResultingList().ToArray();

            }
            return null;
        }

        /// <summary>
        /// Unchecks the project nodes whose project is the module of one of the graph's currently
        /// selected leaf nodes. It runs through ExecuteOrQueueEx bound to the panel Lifetime. No
        /// cookie is used, so each change fires OnNodeStateChanged and the new scope is sent on.
        /// </summary>
        private void UncheckDeletedItems(ICollection<IDiagramGraphElement> diagramGraphElements)
        {
            Shell.Instance.Locks.ExecuteOrQueueEx(Lifetime, "Uncheck items",
                () =>
                {
                    using var _ = ReadLockCookie.Create();
                    var solution = ToolboxDescriptor.Solution;
                    var selectedProjects = ToolboxDescriptor.GraphDescriptor.ArchitectureYFilesWrapper
                        .GetSelectedLeafNodes().SelectNotNull(node => node.TryGetModuleFromElement(solution))
                        .ToHashSet();
                    
                    foreach (var node in TreeModelIteratorHelper.Enumerate(Model))
                    {
                        if (node.DataValue is ProjectItemOccurrence projectItemOccurrence &&
                            projectItemOccurrence.ProjectItem is IProject project && selectedProjects.Contains(project))
                        {
                            SetCheckedState(node, false);
                        }
                    }
                });
        }

        /// <summary>
        /// Makes the checked set match the graph selection. Example: with leaf selection {A} and
        /// project nodes A and B, A becomes checked and B unchecked. Nodes that are not project
        /// occurrences keep their state, unlike CheckItems.
        /// </summary>
        public void CheckOnlySelected()
        {
            Shell.Instance.Locks.ExecuteOrQueueEx(Lifetime, "Uncheck items",
                () =>
                {
                    using var _ = ReadLockCookie.Create();
                    var solution = ToolboxDescriptor.Solution;
                    var selectedProjects = ToolboxDescriptor.GraphDescriptor.ArchitectureYFilesWrapper
                        .GetSelectedLeafNodes().SelectNotNull(node => node.TryGetModuleFromElement(solution)).ToHashSet();
                    
                    foreach (var node in TreeModelIteratorHelper.Enumerate(Model))
                    {
                        if (node.DataValue is ProjectItemOccurrence projectItemOccurrence &&
                            projectItemOccurrence.ProjectItem is IProject project)
                        {
                            if (!selectedProjects.Contains(project))
                            {
                                SetCheckedState(node, false);
                            }

                            else
                            {
                                SetCheckedState(node, true);
                            }
                        }
                    }
                });
        }
        
        [CanBeNull]
        public ArchitectureToolboxDescriptor ToolboxDescriptor => Controller as ArchitectureToolboxDescriptor;

        private void OnNodeStateChanged(object sender, NodeCheckedStateChangedEventArgs args)
        {
            if (myDontFireModel) return;
            myViewChangedEvent.FireIncomingDontProlongate();
        }

        protected override bool Navigate(TreeModelNode node, bool transferFocus,
            TabOptions options = TabOptions.Default)
        {
            // The base navigation runs under a read lock.
            using (ReadLockCookie.Create())
                return base.Navigate(node, transferFocus, options);
        }

        /// <summary>
        /// Projects among the checked occurrences, in tree enumeration order. The list is empty,
        /// never null, when nothing relevant is checked.
        /// </summary>
        [NotNull]
        protected virtual List<IProject> GetScope()
        {
            var checkedItems = GetCheckedItems();
            var scope = new List<IProject>();
            foreach (var item in checkedItems)
            {
                if (item is ProjectItemOccurrence projectItemOccurrence &&
                    projectItemOccurrence.ProjectItem is IProject project)
                {
                    scope.Add(project);
                }
            }

            return scope;
        }

        
        /// <summary>
        /// Lazy, so it walks the whole Model again on each enumeration. A node whose checked state
        /// is null counts as unchecked.
        /// </summary>
        public IEnumerable<IOccurrence> GetCheckedItems()
        {
            foreach (var node in TreeModelIteratorHelper.Enumerate(Model))
            {
                if (node is {DataValue: IOccurrence iOccurrence} && GetCheckedState(node) is {} boolean && boolean)
                {
                    yield return (iOccurrence);
                }
            }
        }

        /// <summary>
        /// Sets every node in Model, passing null to the predicate for nodes without an occurrence.
        /// No cookie is used, so the changes reach ViewStateChanged.
        /// </summary>
        public void CheckItems([NotNull] Predicate<IOccurrence> setChecked)
        {
            using (ReadLockCookie.Create())
            {
                foreach (var node in TreeModelIteratorHelper.Enumerate(Model))
                {
                    var shouldBeChecked = setChecked(node.DataValue as IOccurrence);
                    SetCheckedState(node, shouldBeChecked);
                }
            }
        }

        public void CheckItemsViewOnly([NotNull] Predicate<IOccurrence> setChecked)
        {
            // Same as CheckItems, but the cookie keeps these changes from reaching the descriptor.
            using (new DontChangeModelCookie(this))
            {
                using (ReadLockCookie.Create())
                {
                    foreach (var node in TreeModelIteratorHelper.Enumerate(Model))
                    {
                        var shouldBeChecked = setChecked(node.DataValue as IOccurrence);
                        SetCheckedState(node, shouldBeChecked);
                    }
                }
            }
        }
        
        /// <summary>
        /// Scope guard over myDontFireModel. Dispose always sets the flag to false, so a nested
        /// cookie ends suppression for the outer one as well.
        /// </summary>
        public class DontChangeModelCookie : IDisposable
        {
            private readonly ArchitectureToolBoxPanelWPF myOwner;

            public DontChangeModelCookie(ArchitectureToolBoxPanelWPF owner)
            {
                myOwner = owner;
                myOwner.myDontFireModel = true;
            }

            public void Dispose()
            {
                myOwner.myDontFireModel = false;
            }
        }
    }
}
