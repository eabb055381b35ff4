/*
 * Code-behind for the refactoring notification WPF control; it only loads the content defined in
 * XAML.
 */
using System.Windows.Controls;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  public partial class RefactoringNotificationControl : UserControl
  {
    public RefactoringNotificationControl()
    {
      InitializeComponent();
    }
  }
}
