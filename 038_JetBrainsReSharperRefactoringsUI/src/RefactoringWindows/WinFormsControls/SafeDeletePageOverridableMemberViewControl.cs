/*
 * Renders the overridable-member step by wrapping its WinForms page in an EitherControl. The page
 * binds its model for the workflow executer lifetime it receives, not for the render lifetime
 * passed here.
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
  public class SafeDeletePageOverridableMemberViewControl : ViewControl<SafeDeletePageOverridableMemberViewModel>
  {
    protected override UIElement OnRenderView(Lifetime lifetime, SafeDeletePageOverridableMemberViewModel automation)
    {
      return new EitherControl(new SafeDeletePageOverridableMember(automation.Model, automation.WorkflowWorkflowExecuterLifetime, automation.WorkflowEnvironment));
    }
  }
}
