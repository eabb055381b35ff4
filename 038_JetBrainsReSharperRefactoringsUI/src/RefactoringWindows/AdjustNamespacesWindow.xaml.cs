/*
 * Provides the user-control view for the namespace-adjustment view model, with its layout loaded
 * from XAML by InitializeComponent.
 */
using System.Windows.Controls;
using JetBrains.Application.UI.Automation;
using JetBrains.Rider.Model.Refactorings;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  [View(ViewKind.UserControl)]
  public partial class AdjustNamespacesWindow : UserControl, IView<RdAdjustNamespacesViewModel>
  {
    public AdjustNamespacesWindow()
    {
      InitializeComponent();
    }
  }
}
