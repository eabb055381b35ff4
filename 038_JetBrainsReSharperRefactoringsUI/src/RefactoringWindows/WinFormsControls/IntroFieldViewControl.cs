/*
 * Registers a document-window view for IntroFieldViewModel that renders an IntroFieldWindow,
 * wrapped in an EitherControl.
 */
using System.Windows;
using JetBrains.Application.UI.Automation;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.DataFlow;
using JetBrains.ReSharper.Feature.Services.Refactorings.UI;
using JetBrains.ReSharper.Refactorings.CSharp;
using JetBrains.ReSharper.Refactorings.IntroduceField;
using JetBrains.ReSharper.Refactorings.Workflow;
using JetBrains.UI.SrcView.Automation;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
  [View(ViewKind.DocumentWindow)]
  public class IntroFieldViewControl : ViewControl<IntroFieldViewModel>
  {
    /// <summary>
    /// A new window is built on every render from the model, page, workflow and language that the
    /// view model carries.
    /// </summary>
    protected override UIElement OnRenderView(Lifetime lifetime, IntroFieldViewModel automation)
    {
      return new EitherControl(new IntroFieldWindow(automation.Model, automation.IntroFieldWindowPage, 
      automation.Workflow, automation.Language));
    }
  }
}
