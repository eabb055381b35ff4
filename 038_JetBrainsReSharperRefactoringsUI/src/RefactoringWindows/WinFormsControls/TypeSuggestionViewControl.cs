/*
 * Presents the WinForms type suggestion editor as a small-window view for an
 * UnresolvedTypeFactory.
 */
using System.Windows;
using JetBrains.Application.UI.Automation;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.DataFlow;
using JetBrains.ReSharper.Refactorings.ChangeSignature.Impl;
using JetBrains.UI.SrcView.Automation;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
  [View(ViewKind.SmallWindow)]
  public class TypeSuggestionViewControl : ViewControl<UnresolvedTypeFactory>
  {
    protected override UIElement OnRenderView(Lifetime lifetime, UnresolvedTypeFactory automation)
    {
      // A new WinForms window is built on each render and wrapped in EitherControl so it can sit
      // in the returned UIElement.
      return new EitherControl(new TypeSuggestionWindow(automation));
    }
  }
}
