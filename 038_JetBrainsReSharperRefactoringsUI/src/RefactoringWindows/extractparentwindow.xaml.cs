/*
 * Code-behind for the extract-parent WPF view of RdExtractParentViewModel. Its constructor only
 * loads the XAML markup.
 */
using JetBrains.Application.UI.Automation;
using JetBrains.Rider.Model.Refactorings;
using System.Windows;
using System.Windows.Controls;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  [View]
  public partial class ExtractParentWindow : UserControl, IView<RdExtractParentViewModel>
  {
    public ExtractParentWindow()
    {
      InitializeComponent();
    }
  }
}
