/*
 * Runs a refactoring workflow in a separate wizard window when interactive UI is available. The
 * host is owned by the active main window, if there is one, and uses the solution's locks as its
 * threading. The executer then drives the workflow through that host.
 */
using JetBrains.Application;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.DataContext;
using JetBrains.Application.Progress;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Components.Theming;
using JetBrains.Application.UI.Controls.JetPopupMenu.Detail;
using JetBrains.Application.UI.Help;
using JetBrains.Application.UI.Progress;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.Application.UI.Validation;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.StdApplicationUI;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI
{
  [ShellComponent]
  [ZoneMarker(typeof(IUIInteractiveZone))]
  public class WinformsRefactoringActionHostProvider : IRefactoringActionHostProvider
  {
    public virtual void ExecuteRefactoring(IDataContext context, IRefactoringWorkflow workflow)
    {
      // The host's owner parameter is annotated CanBeNull, so having no active window is allowed.
      var host = new WorkflowHostWithWizardForm(
        IMainWindowEx.TryGetActiveWindow(Shell.Instance.GetComponent<IUIApplication>().MainWindow), workflow.Solution.Locks);
      WorkflowExecuter.ExecuteWithCustomHost(context, workflow, host);
    }
  }
}
