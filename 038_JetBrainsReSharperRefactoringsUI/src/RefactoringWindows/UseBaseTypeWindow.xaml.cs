/*
 * Small-window view for RdUseBaseTypeViewModel. The constructor only builds the layout declared in
 * the paired XAML.
 */
using System.Windows;
using System.Windows.Controls;
using JetBrains.Application.UI.Automation;
using JetBrains.Rider.Model.Refactorings;
using JetBrains.UI.PopupLayout;
using JetBrains.UI.PopupLayout.Placement;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  [View(ViewKind.SmallWindow)]
  public partial class UseBaseTypeWindow : UserControl, IView<RdUseBaseTypeViewModel>
  {
    public UseBaseTypeWindow()
    {
      InitializeComponent();
    }
  }
}
