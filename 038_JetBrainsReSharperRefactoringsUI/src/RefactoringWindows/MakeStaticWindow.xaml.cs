/*
 * WPF code-behind for a user control that implements IView for RdMakeStaticViewModel. The
 * constructor carries no logic beyond loading the control's XAML-defined layout through
 * InitializeComponent.
 */
using JetBrains.Application.UI.Automation;
using JetBrains.DocumentManagers.Transactions;
using JetBrains.ReSharper.Refactorings.MakeStatic;
using JetBrains.ReSharper.Refactorings.Shared.Forms;
using JetBrains.Rider.Model.Refactorings;
using System.Windows.Controls;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  [View(ViewKind.Normal)]
  public partial class MakeStaticWindow : UserControl, IView<RdMakeStaticViewModel>
  {
    public MakeStaticWindow()
    {
      InitializeComponent();
    }
  }
}
