/*
 * Shows the move-to-folder items as a checked tree. The view takes its services from the shell,
 * routes its Navigate event to the controller and uses a MoveToFolderPresenter built from the
 * workflow to draw nodes.
 */
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Tooltips;
using JetBrains.Application.UI.TreeModels;
using JetBrains.Psi.Features.UI.DevExpressTreeView;
using JetBrains.ReSharper.Refactorings.Move.MoveToFolder;
using JetBrains.ReSharper.Refactorings.Move.MoveToFolder.Pages;
using JetBrains.ReSharper.Resources.Shell;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
    public class MoveToFolderTreeView : TreeModelViewChecked
    {
        /// <summary>
        /// The tooltip manager is fetched with TryGetComponent and so may be absent; the other
        /// services are fetched with GetComponent.
        /// </summary>
        public MoveToFolderTreeView(TreeModel model, MoveToFolderTreeController controller,
            MoveToFolderWorkflow workflow) : base(model, controller,
            Shell.Instance.GetComponent<IUIApplication>(), Shell.Instance.TryGetComponent<ITooltipManager>(),
            Shell.Instance.GetComponent<IWindowsHookManager>(), Shell.Instance.GetComponent<IActionManager>())
        {
            Navigate += controller.Navigate;
            Presenter = new MoveToFolderPresenter(workflow);
        }
    }
}
