/*
 * WPF code-behind for a user control registered as the view over RdMoveInstanceViewModel. All
 * behaviour shown here is the constructor, which loads the control's XAML-defined content through
 * InitializeComponent.
 */
using JetBrains.Application.UI.Automation;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Refactorings.MoveInstanceMethod;
using JetBrains.ReSharper.Refactorings.Naming;
using JetBrains.ReSharper.Refactorings.Shared.Forms;
using JetBrains.Rider.Model.Refactorings;
using System.Windows.Controls;
using JetBrains.Util;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  [View(ViewKind.Normal)]
  public partial class MoveInstanceWindow : UserControl, IView<RdMoveInstanceViewModel>
  {
    public MoveInstanceWindow()
    {
      InitializeComponent();
    }
  }
}
