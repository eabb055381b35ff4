/*
 * Drives the move-to-folder item tree. Every node starts expanded and quick search never matches.
 * The controller also handles navigation requests: a request is marked handled at once, while the
 * jump to the source of a declaration item is run or queued through the shell's reentrancy guard.
 */
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls.TreeView;
using JetBrains.Application.UI.TreeModels;
using JetBrains.Psi.Features.UI.DevExpressTreeView;
using JetBrains.ReSharper.Feature.Services.Navigation.NavigationExtensions;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Refactorings.Move.MoveToFolder;
using JetBrains.ReSharper.Refactorings.Move.MoveToFolder.Impl;
using JetBrains.ReSharper.Resources.Shell;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
    public class MoveToFolderTreeController : TreeViewController
    {
        private readonly MoveToFolderWorkflow myWorkflow;

        public MoveToFolderTreeController(MoveToFolderWorkflow workflow) : base(
            Shell.Instance.GetComponent<IUIApplication>())
        {
            myWorkflow = workflow;
        }

        public override bool ExpandNodeInitially(TreeModelNode modelNode) => true;

        public override bool QuickSearchMatches(TreeModelNode modelNode, string quickSearchText) => false;

        /// <summary>
        /// The work runs under a read lock after asserting that all documents are committed. Only
        /// MoveToFolderHierarchyDeclarationItem values navigate, and nothing happens if the item's
        /// pointer no longer resolves to a tree node.
        /// </summary>
        public void Navigate(object sender, TreeModelView.TreeModelViewNavigateEventArgs e)
        {
            Shell.Instance.Invocator.ReentrancyGuard.ExecuteOrQueue("MemberListTreeControl.DoubleClick", () =>
            {
                using(ReadLockCookie.Create())
                {
                    myWorkflow.Solution.GetPsiServices().Files.AssertAllDocumentAreCommitted();

                    if(e.ViewNode.ToModel().DataValue is MoveToFolderHierarchyDeclarationItem item)
                    {
                        var node = item.Pointer.GetTreeNode();
                        if(node != null)
                        {
                            node.NavigateToTreeNode(true);
                        }
                    }
                }
            });
            // Set synchronously, so the view treats the event as handled even if the navigation is
            // still queued.
            e.Handled = true;
        }
    }
}
