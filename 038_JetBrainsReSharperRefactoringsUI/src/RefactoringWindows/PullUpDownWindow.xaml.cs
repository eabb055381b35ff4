/*
 * Code-behind for an embedded view tied to RdMoveUpDownViewModel through IView; apart from
 * implementing IView, its constructor only loads the markup.
 */
using JetBrains.Application.UI.Automation;
using JetBrains.Rider.Model.Refactorings;
using System.Windows.Controls;
using JetBrains.Application;
using JetBrains.Application.Parts;
using JetBrains.Application.UI.UIAutomation;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  /// <summary>
  /// Interaction logic for PullUpDownWindow.xaml
  /// </summary>
  [View(ViewKind.Embedded)]
  public partial class PullUpDownWindow : UserControl, IView<RdMoveUpDownViewModel>
  {
    public PullUpDownWindow()
    {
      InitializeComponent();
    }
  }
}
