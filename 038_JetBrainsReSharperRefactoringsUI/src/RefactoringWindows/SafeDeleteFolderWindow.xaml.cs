/*
 * A WPF user control, marked as an embedded view for RdSafeDeleteFolderViewModel, whose whole
 * layout comes from its XAML markup and which adds no code-behind logic.
 */
using System.Windows;
using System.Windows.Controls;
using JetBrains.Application;
using JetBrains.Application.UI.Automation;
using JetBrains.Application.Parts;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.ReSharper.Refactorings.SafeDeleteTheSecond;
using JetBrains.Rider.Model.Refactorings;
using JetBrains.Util;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  /// <summary>
  /// Interaction logic for SafeDeleteFolderWindow.xaml
  /// </summary>
  [View(ViewKind.Embedded)]
  public partial class SafeDeleteFolderWindow : UserControl, IView<RdSafeDeleteFolderViewModel>
  {
    public SafeDeleteFolderWindow()
    {
      // Loads the XAML-defined content; named elements stay null until this call runs.
      InitializeComponent();
    }
  }
}
