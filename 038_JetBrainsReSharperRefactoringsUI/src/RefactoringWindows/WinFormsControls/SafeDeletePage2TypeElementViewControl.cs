/*
 * An embedded view control that wraps a SafeDeletePage2TypeElement, built from the view model's
 * model, data element kind and data workflow, in an EitherControl so it renders as a WPF element.
 */
using System.Windows.Controls;
using JetBrains.Application;
using JetBrains.Application.UI.Automation;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.Application.UI.WinFormsSupport;
using JetBrains.DataFlow;
using JetBrains.ReSharper.Refactorings.SafeDeleteTheSecond;
using JetBrains.UI.SrcView.Automation;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
  [ViewAttribute(ViewKind.Embedded)]
  public class SafeDeletePage2TypeElementViewControl : ViewControl<SafeDeletePage2TypeElementViewModel>
  {
    protected override System.Windows.UIElement OnRenderView(Lifetime lifetime, SafeDeletePage2TypeElementViewModel automation)
    {
      return new EitherControl(new SafeDeletePage2TypeElement(automation.Model, automation.DataElementKind, automation.DataWorkflow));
    }
  }
}
