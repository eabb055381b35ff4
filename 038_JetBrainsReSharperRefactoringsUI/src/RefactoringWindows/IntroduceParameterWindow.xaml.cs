/*
 * WPF code-behind for a user control that implements IView for RdIntroduceParameterViewModel. The
 * constructor does nothing beyond loading the control's XAML-defined content.
 */
using JetBrains.Application.UI.Automation;
using JetBrains.Rider.Model.Refactorings;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Application.PersistentMap;
using JetBrains.DocumentModel;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  [View(ViewKind.Normal)]
  public partial class IntroduceParameterWindow : UserControl, IView<RdIntroduceParameterViewModel>
  {
    public IntroduceParameterWindow()
    {
      InitializeComponent();
    }
  }
}
