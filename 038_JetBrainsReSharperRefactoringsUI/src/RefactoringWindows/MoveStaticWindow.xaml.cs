/*
 * WPF code-behind for a user control serving as the view over RdMoveStaticViewModel. The
 * constructor only loads its XAML-defined content.
 */
using JetBrains.Application.UI.Automation;
using JetBrains.ReSharper.Refactorings.MoveStaticMember;
using JetBrains.Rider.Model.Refactorings;
using System.Windows.Controls;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  [View(ViewKind.Normal)]
  public partial class MoveStaticWindow : UserControl, IView<RdMoveStaticViewModel>
  {
    public MoveStaticWindow()
    {
      InitializeComponent();
    }
  }
}
