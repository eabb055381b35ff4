/*
 * WPF view that hosts the WinForms default-parameter control for a DefaultParameterViewModel and
 * wraps it in EitherControl. The control's binding lifetime comes from the view model's own
 * Lifetime, not the render lifetime passed in.
 */
using System.Windows;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Automation;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.DataFlow;
using JetBrains.ReSharper.Refactorings.ChangeSignature.Impl;
using JetBrains.UI.SrcView.Automation;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
  [View(ViewKind.WPFView)]
  public class DefaultParameterViewControl : ViewControl<DefaultParameterViewModel>
  {
    protected override UIElement OnRenderView(Lifetime lifetime, DefaultParameterViewModel automation)
    {
      return new EitherControl(new DefaultParameterValueWindow(automation.Model, automation.InstanceLocks, automation.Lifetime,
        automation.ChangeModel));
    }
  }
}
