/*
 * WPF code-behind for a user control that implements IView for RdMoveToNamespaceViewModel. Its
 * only logic is the constructor, which loads the control's XAML-defined layout through
 * InitializeComponent.
 */
using JetBrains.Application.UI.Automation;
using JetBrains.ReSharper.Refactorings.MoveToNamespace;
using JetBrains.ReSharper.Refactorings.Naming;
using JetBrains.ReSharper.Refactorings.Shared.Forms;
using JetBrains.Rider.Model.Refactorings;
using System.Windows.Controls;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  [View(ViewKind.Normal)]
  public partial class MoveToNamespaceWindow : UserControl, IView<RdMoveToNamespaceViewModel>
  {
    public MoveToNamespaceWindow()
    {
      InitializeComponent();
    }
  }
}
