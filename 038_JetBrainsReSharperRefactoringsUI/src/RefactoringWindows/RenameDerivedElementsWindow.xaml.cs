/*
 * Code-behind for an embedded view tied to NameChangesViewModel through IView. Its constructor
 * only loads the markup, and the view kind comes from the View attribute.
 */
using System.Windows;
using System.Windows.Controls;
using JetBrains.Application;
using JetBrains.Application.UI.Automation;
using JetBrains.Application.Parts;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.ReSharper.Refactorings.PostRename;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  /// <summary>
  /// Interaction logic for RenameDerivedElementsWindow.xaml
  /// </summary>
  [View(ViewKind.Embedded)]
  public partial class RenameDerivedElementsWindow : UserControl, IView<NameChangesViewModel>
  {
    public RenameDerivedElementsWindow()
    {
      InitializeComponent();
    }
  }
}
