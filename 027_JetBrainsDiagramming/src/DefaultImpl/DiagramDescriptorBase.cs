/*
 * Base descriptor that binds a yFiles graph wrapper to a lifetime, an undo helper, data-context
 * rules and a toolbar. When the wrapper has a graph control, the constructor routes the wrapper's
 * undo and redo events to Undo and Redo, which run the undo helper under a read lock. It also
 * registers data rules exposing the current selection and a popup anchor, then builds the action
 * bar. The ShowOnly methods compute which leaf nodes stay visible and hide everything else as a
 * single undoable RemoveNodesAction. AddElementsInternal and RemoveElementsInternal change the
 * view model graph first, then push the collected GraphDiff to the yFiles graph. Navigate centres
 * the view on a node after a short delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Annotations;
using JetBrains.Application.DataContext;
using JetBrains.Application.Progress;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.DataContext;
using JetBrains.Application.UI.Diagramming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.Application.UI.Diagramming.Layout;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.DataFlow;
using JetBrains.Diagramming.DiagramsAPI.Graph;
using JetBrains.Diagramming.Wrapper;
using JetBrains.UI.ActionSystem.ActionBar;
using JetBrains.UI.Application;
using JetBrains.UI.DataContext;
using JetBrains.UI.Extensions;
using JetBrains.Util;
using yWorks.Canvas.Geometry.Structs;
using yWorks.Canvas.Model;
using yWorks.Support;
using yWorks.Support.Extensions;
using yWorks.yFiles.UI;
using yWorks.yFiles.UI.Model;

namespace JetBrains.Diagramming.DefaultImpl
{
    public class DiagramDescriptorBase : IDiagramDescriptor
    {
        private readonly YFilesGraphWrapperBase myYFilesWrapper;
        [NotNull] private readonly LifetimeDefinition myLifetimeDefinition;
        [NotNull] private readonly UndoHelper myUndoHelper;
        [CanBeNull] 
        private readonly IActionBarManager myActionBarManager;
        [NotNull]
        private readonly IShellLocks myLocks;
        /// <summary>
        /// Data key whose value is a snapshot list of the currently selected yFiles model items.
        /// </summary>
        public static readonly DataConstant<IEnumerable<IModelItem>> YFilesModelItems =
        new DataConstant<IEnumerable<IModelItem>>("YFilesModelItems");
   
        protected DiagramDescriptorBase([NotNull] YFilesGraphWrapperBase wrapper, [NotNull] IActionManager actionManager,
            [NotNull] LifetimeDefinition lifetimeDefinition, [CanBeNull] IActionBarManager actionBarManager, [NotNull] IShellLocks locks)
        {
            myLifetimeDefinition = lifetimeDefinition;
            myActionBarManager = actionBarManager;
            myLocks = locks;

            myYFilesWrapper = wrapper;

            // Overwrites the definition stored above with the one returned here;
            // DescriptorLifetime, the undo helper and the data rules all use this stored
            // definition's lifetime.
            myLifetimeDefinition = lifetimeDefinition.EnsureEverTerminated_FreeThreaded("ArchitectureGraphDescriptor");
            // Must come after the line above, because DescriptorLifetime reads
            // myLifetimeDefinition.
            myUndoHelper = new UndoHelper(DescriptorLifetime, myLocks);

            Lifetime descriptorLifetime = myLifetimeDefinition.Lifetime;
            // Without a graph control, no undo or redo subscriptions, data rules or toolbar are
            // set up; the undo helper still exists.
            if (YFilesWrapper.GraphControl != null)
            {
                // These subscriptions use the parameter's lifetime, whereas the data rules below
                // use the stored definition's lifetime.
                YFilesWrapper.RedoEvent.Outgoing.Advise(lifetimeDefinition.Lifetime, Redo);
                YFilesWrapper.UndoEvent.Outgoing.Advise(lifetimeDefinition.Lifetime, Undo);

                AvalonEx.PushHandler<GetDataRulesEventArgs.GetDataRulesEventHandler>(YFilesWrapper.GraphControl, descriptorLifetime, GetDataRulesEventArgs.GetDataRulesEvent,
                    (sender, args) =>
                    {
                        args.DataRules.AddRule(
                            "YFilesModelItemsFromGraph",
                            YFilesModelItems, GetYFilesModelItems
                        );
                    });

                // The popup anchor is computed on each lookup from the selection at that moment,
                // so it follows the latest selection.
                AvalonEx.PushHandler<GetDataRulesEventArgs.GetDataRulesEventHandler>(YFilesWrapper.GraphControl, descriptorLifetime, GetDataRulesEventArgs.GetDataRulesEvent,
                    delegate(object sender, GetDataRulesEventArgs args)
                    {
                        args.DataRules.AddRule(
                            "PopupWindowContextSourceFromGraph",
                            UIDataConstants.PopupWindowContextSource,
                            (IDataContext context) => GetPopupContextFrom(actionManager));
                    });
                // A virtual call from the constructor, so an override runs before the derived
                // constructor body and cannot rely on fields set there.
                InitActionBar();
            }
        }

        /// <summary>
        /// Returning null disables the toolbar in InitActionBar.
        /// </summary>
        [CanBeNull]
        protected virtual string GetActionGroupName()
        {
            return "BaseDiagramToolbar";
        }

        [NotNull]
        public UndoHelper UndoHelper
        {
            get { return myUndoHelper; }
        }

        [NotNull]
        public Control YFilesControl
        {
            get { return YFilesWrapper.WindowControl; }
        }

        public Lifetime DescriptorLifetime
        {
            get { return myLifetimeDefinition.Lifetime; }
        }

        /// <summary>
        /// Runs now or later under a read lock, tied to the descriptor lifetime.
        /// </summary>
        public void Undo()
        {
            myLocks.ExecuteOrQueueReadLock(myLifetimeDefinition.Lifetime, "UndoDiagrams", () => myUndoHelper.Undo());
        }

        public void Redo()
        {
            myLocks.ExecuteOrQueueReadLock(myLifetimeDefinition.Lifetime, "RedoDiagrams", () => myUndoHelper.Redo());
        }

        [NotNull]
        public YFilesGraphWrapperBase YFilesWrapper
        {
            get { return myYFilesWrapper; }
        }

        public void RefreshLayout()
        {
            myYFilesWrapper.RefreshLayoutAll();
        }

        protected virtual void InitActionBar()
        {
            // The toolbar goes into the first StackPanel found under the window control; if there
            // is none, no toolbar is created.
            var panel = YFilesControl.FindDescendant<StackPanel>();
            if (panel != null)
            {
                string toolbarGroup = GetActionGroupName();
                // Either a null group name or a missing action bar manager leaves the diagram
                // without a toolbar.
                if (toolbarGroup == null || myActionBarManager == null)
                    return;

                // The action bar manager is typed as nullable, so it is dereferenced here only
                // after the check above.
                var archToolbar = myActionBarManager.CreateActionBarForAvalonControl(
                    DescriptorLifetime, toolbarGroup, YFilesControl);

                panel.AddChild(archToolbar);
            }
        }

        [NotNull]
        private IEnumerable<IModelItem> GetYFilesModelItems([NotNull] IDataContext context)
        {
            // Copying into a new list makes the returned value a snapshot rather than a live view
            // of the selection.
            var selection = YFilesWrapper.Selection;
            var result = new List<IModelItem>();
            foreach (IModelItem item in selection)
            {
                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Expands the set by one step only, because the loop walks a copy made before any
        /// additions. For example, with A→B→C and initial set {A}, the result is {A, B}, not {A, B,
        /// C}. Edges rejected by filterFunc and edges with a null target are skipped.
        /// </summary>
        protected static void AddReferencedSet([NotNull] JetHashSet<IDiagramGraphNode> initialSet,
            Func<IDiagramGraphEdge, bool> filterFunc)
        {
        // We do not use GetNestedItemsRecursive here, because we want select only explicitly referenced parents as well
            List<IDiagramGraphNode> imports = new List<IDiagramGraphNode>(initialSet);
            foreach (var diagramNode in imports) {
                var outcomingEdges = diagramNode.Outcoming;
                foreach (var edge in outcomingEdges) {
                    if (!filterFunc(edge))
                        continue;

                    var target = edge.Target;
                    if (target != null) {
                        initialSet.Add(target);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of AddReferencedSet over incoming edges: it adds edge sources one step back, and
        /// iterating a copy lets the loop add to initialSet.
        /// </summary>
        protected static void AddDependentSet([NotNull] JetHashSet<IDiagramGraphNode> initialSet,
            Func<IDiagramGraphEdge, bool> filterFunc)
        {
            List<IDiagramGraphNode> importers = new List<IDiagramGraphNode>(initialSet);
            foreach (var diagramNode in importers) {
                var incomingEdges = diagramNode.Incoming;
                foreach (var edge in incomingEdges) {
                    if (!filterFunc(edge))
                        continue;

                    var source = edge.Source;
                    initialSet.Add(source);
                }
            }
        }

    // Directly referenced and all nested items in such elements. Doesn't selects outer parents, if directly referenced.
        public virtual void ShowOnlyThisAndReferenced(ICollection<IDiagramGraphNode> targetNodes)
        {
            var initialSet = targetNodes.ToHashSet();
            // The accept-all filter makes every outgoing edge count as a reference.
            AddReferencedSet(initialSet, edge => true);
            ShowOnlyThese(initialSet);
        }
    // Directly dependent and all nested items in such elements. Doesn't selects outer parents, if directly dependent.
        public virtual void ShowOnlyThisAndDependent(ICollection<IDiagramGraphNode> targetNodes)
        {
            var initialSet = targetNodes.ToHashSet();
            AddDependentSet(initialSet, edge => true);
            ShowOnlyThese(initialSet);
        }


        /// <summary>
        /// The targets are expanded to their non-group nested items; every other node of the view
        /// model graph is hidden together with its related elements. The whole step becomes one
        /// action on the undo helper, so a single undo restores it.
        /// </summary>
        public virtual void ShowOnlyThese(ICollection<IDiagramGraphNode> targetNodes)
        {
            var alwaysVisible = GetOnlylLeafAndAllNested(targetNodes);

            // Except compares against the expanded set, so a selected group node whose leaves are
            // kept is itself hidden.
            var hiddenNodes = YFilesWrapper.ViewModelGraph.Nodes.Except(alwaysVisible).ToList();

            var relatedElements = hiddenNodes.GetRelatedElements();
            var hideNotImportedAction = new RemoveNodesAction(relatedElements, this);
            UndoHelper.DoActionAndPush(hideNotImportedAction);
        }

        [CanBeNull]
        private PopupWindowContextSource GetPopupContextFrom([NotNull] IActionManager actionManager)
        {
            // Takes the first selected item that is a node or a bend. A node yields its
            // bottom-left corner: a node at (10, 20) with height 30 gives (10, 50). A bend yields
            // its location.
            PointD? elementPoint = null;
            var selection = YFilesWrapper.Selection;
            foreach (var elementModelItem in selection.OfType<IModelItem>())
            {
            // Position is the most bottom left point outside the node
                var yNode = elementModelItem as INode;
                if (yNode != null)
                {
                    elementPoint = new PointD(yNode.Layout.X, yNode.Layout.Y + yNode.Layout.Height); 
                }
                var yBend = elementModelItem as IBend;
                if (yBend != null)
                {
                    elementPoint = new PointD(yBend.Location);
                }

                if (elementPoint != null)
                    break;
            }
            // With no node or bend selected, the rule supplies null and no popup context is
            // available.
            if (elementPoint == null)
                    return null;

            return new PopupWindowContextSource(
                lifetime => new YFilesToolWindowPopupContext(YFilesWrapper.GraphControl, lifetime, actionManager, elementPoint.Value));
        }


        public ICollection<IDiagramGraphNode> GetAllLeafElementsUnderSelection()
        {
            // Only selected yFiles nodes whose Tag holds a diagram node count; other selected
            // items are ignored.
            var selectedItems = YFilesWrapper.Selection.OfType<INode>().SelectNotNull(node => node.Tag as IDiagramGraphNode);
            return GetOnlylLeafAndAllNested(selectedItems);
        }

        /// <summary>
        /// Group nodes are left out of the result, so it holds only non-group items. The set
        /// removes duplicates that arise when selected items nest inside one another.
        /// </summary>
        public virtual ICollection<IDiagramGraphNode> GetOnlylLeafAndAllNested(IEnumerable<IDiagramGraphNode> selectedItems)
        {
            var result = new JetHashSet<IDiagramGraphNode>();
            foreach (var diagramNode in selectedItems)
            {
            // We need to add all nested items, because of nested items get filtered inside yFiles graph 
                var nestedItems = YFilesWrapper.GetNestedItemsRecursive(diagramNode);
                foreach (var nestedItem in nestedItems)
                    if (!(nestedItem is IDiagramGroupNode))
                        result.Add(nestedItem);
            }
            return result;

        }

        internal void AddElementsInternal(ICollection<IDiagramGraphElement> itemsToAdd)
        {
            var diff = new GraphDiff();
            // Existing elements are collected up front so items already in the view model graph
            // are not added again or reported in the diff.
            var allElements = YFilesWrapper.ViewModelGraph.Elements().ToHashSet();
            foreach (var element in itemsToAdd)
            {
                if (allElements.Contains(element))
                    continue;
                diff.NewElements.Add(element);
                YFilesWrapper.ViewModelGraph.AddElement(element);
            }
            using (TryReadLockCookie.Create(NullProgressIndicator.Instance, myLocks, null, false)) // it's important that we don't have any synchronous descendant locks here, because we wait for UI background thread to update view
            {
                // The yFiles graph is updated from the diff only after the view model graph
                // already holds the new elements.
                YFilesWrapper.UpdateYFilesGraph(diff);
            }
        }
        internal void RemoveElementsInternal(ICollection<IDiagramGraphElement> diagramGraphElements)
        {
            var diff = new GraphDiff();
			// Elements that are not in the view model graph are skipped, so removing something
			// already hidden changes nothing.
			var allElements = YFilesWrapper.ViewModelGraph.Elements().ToHashSet();
            foreach (var element in diagramGraphElements)
            {
                if (!allElements.Contains(element))
                    continue;
                diff.ElementsToRemove.Add(element);
                YFilesWrapper.ViewModelGraph.RemoveElement(element);
            }
            using (TryReadLockCookie.Create(NullProgressIndicator.Instance, myLocks, null, false)) // it's important that we don't have any synchronous descendant locks here, because we wait for UI background thread to update view
            {
                YFilesWrapper.UpdateYFilesGraph(diff);
            }
        }

        public void Navigate(IDiagramGraphNode graphNode)
        {
            // Finds the first yFiles node whose Tag equals the given diagram node; if there is
            // none, the method does nothing.
            var node = YFilesWrapper.GraphControl.Graph.Nodes.Where(
                yNode =>
                {
                    var diagramNode = yNode.Tag as IDiagramGraphNode;
                    if (diagramNode == null)
                        return false;
                    return graphNode.Equals(diagramNode);
                }).FirstOrDefault();
            if (node == null)
                return;
            // Centring and zoom happen 200 ms later on the descriptor lifetime, reading the node's
            // layout at that time; the zoom is always set to 0.5.
            myLocks.QueueAt(DescriptorLifetime, "Navigate to node", TimeSpan.FromMilliseconds(200),
                    () =>
                    {
                        YFilesWrapper.GraphControl.Center = node.Layout.GetCenter();
                        YFilesWrapper.GraphControl.Zoom = 0.5;
                    });
        }
    }
}
