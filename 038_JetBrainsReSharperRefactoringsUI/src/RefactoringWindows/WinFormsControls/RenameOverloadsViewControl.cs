/*
 * An embedded view control that renders a rename-overloads view model as a WPF element. It builds
 * a WinForms RenameOverloadsWindow from the model's workflow and page and wraps it in an
 * EitherControl.
 */
using System.Windows.Forms;
using JetBrains.Application;
using JetBrains.Application.UI.Automation;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.Application.UI.WinFormsSupport;
using JetBrains.DataFlow;
using JetBrains.ReSharper.Refactorings.Rename;
using JetBrains.UI.SrcView.Automation;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
  [ViewAttribute(ViewKind.Embedded)]
  public class RenameOverloadsViewControl : ViewControl<RenameOverloadsViewModel>
  {
    protected override System.Windows.UIElement OnRenderView(Lifetime lifetime, RenameOverloadsViewModel automation)
    {
      return new EitherControl(new RenameOverloadsWindow(automation.Workflow, automation.Model));
    }
  }
}
