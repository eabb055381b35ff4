/*
 * Renders the remove-empty-files confirmation by wrapping its WinForms check box in an
 * EitherControl built from the view model's model and workflow. The box then follows and updates
 * DeleteFiles for the workflow executer lifetime.
 */
using System.Windows;
using JetBrains.Application.UI.Automation;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.DataFlow;
using JetBrains.ReSharper.Refactorings.SafeDeleteTheSecond;
using JetBrains.UI.SrcView.Automation;
using JetBrains.Util;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
  [View(ViewKind.Light)]
  public class SafeDeleteRemoveFilesConfirmationViewControl : ViewControl<SafeDeleteRemoveFilesConfirmationViewModel>
  {
    protected override UIElement OnRenderView(Lifetime lifetime, SafeDeleteRemoveFilesConfirmationViewModel automation)
    {
      return new EitherControl(new SafeDeleteRemoveFilesConfirmation(automation.Model, automation.Workflow));
    }
  }
}
