/*
 * WPF code-behind for a user control that serves as the view for RdMethodToPropertyViewModel. Its
 * constructor only loads the control's XAML-defined content through InitializeComponent.
 */
using JetBrains.Application.UI.Automation;
using JetBrains.ReSharper.Psi;
using JetBrains.Rider.Model.Refactorings;
using System.Windows.Automation;
using System.Windows.Controls;
using JetBrains.Util;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  [View(ViewKind.Normal)]
  public partial class FunctionToPropertyWindow : UserControl, IView<RdMethodToPropertyViewModel>
  {
    public FunctionToPropertyWindow()
    {
      InitializeComponent();
    }
  }
}
