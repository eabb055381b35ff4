/*
 * WPF code-behind for a user control registered as the view over InlineParameterViewModel. Its
 * only logic is the constructor, which loads the XAML-defined layout through InitializeComponent.
 */
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Automation;
using JetBrains.ReSharper.Refactorings.InlineParameter.UI;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.Threading;
using System.Windows.Controls;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  [View(ViewKind.Normal)]
  public partial class InlineParameterWindow : UserControl, IView<InlineParameterViewModel>
  {
    public InlineParameterWindow()
    {
      InitializeComponent();
    }
  }
}
