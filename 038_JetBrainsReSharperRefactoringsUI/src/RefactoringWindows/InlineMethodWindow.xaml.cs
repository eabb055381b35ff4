/*
 * WPF code-behind for a user control acting as the view for InlineMethodPageModel. The constructor
 * just loads its XAML-defined content.
 */
using JetBrains.Application.UI.Automation;
using JetBrains.Rider.Model.Refactorings;
using System.Windows.Controls;
using JetBrains.Platform.RdFramework.Util;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  [View(ViewKind.Normal)]
  public partial class InlineMethodWindow : UserControl, IView<InlineMethodPageModel>
  {
    public InlineMethodWindow()
    {
      InitializeComponent();
    }
  }
}
