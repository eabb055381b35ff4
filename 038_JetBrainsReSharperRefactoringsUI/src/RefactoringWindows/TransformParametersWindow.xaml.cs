/*
 * Code-behind for a small-window view bound to TransformParametersViewModel through IView. Its
 * constructor only builds the layout declared in the paired XAML.
 */
using System.Windows;
using System.Windows.Controls;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Automation;
using JetBrains.ReSharper.Refactorings.TransformParameters;
using JetBrains.UI.PopupLayout;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  [View(ViewKind.SmallWindow)]
  public partial class TransformParametersWindow : UserControl, IView<TransformParametersViewModel>
  {
    public TransformParametersWindow()
    {
      InitializeComponent();
    }
  }
}
