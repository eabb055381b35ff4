/*
 * Renders the safe-delete start step as an empty StackPanel. The step shows no controls and reads
 * nothing from its view model or lifetime.
 */
using System.Windows;
using System.Windows.Controls;
using JetBrains.Application.UI.Automation;
using JetBrains.DataFlow;
using JetBrains.ReSharper.Refactorings.SafeDeleteTheSecond;
using JetBrains.UI.SrcView.Automation;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows.WinFormsControls
{
  [View(ViewKind.Light)]
  public class SafeDeletePageStartWindow : ViewControl<SafeDeletePageStartViewModel>
  {
    protected override UIElement OnRenderView(Lifetime lifetime, SafeDeletePageStartViewModel automation)
    {
      return new StackPanel();
    }
  }
}
