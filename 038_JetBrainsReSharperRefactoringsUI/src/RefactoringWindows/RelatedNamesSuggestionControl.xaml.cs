/*
 * Code-behind for a user control whose constructor only loads its markup; it adds no members of
 * its own.
 */
using JetBrains.Application;
using JetBrains.Application.Parts;
using JetBrains.Application.UI.UIAutomation;
using System.Windows.Controls;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  /// <summary>
  /// Interaction logic for RelatedNamesSuggestionControl.xaml
  /// </summary>
  public partial class RelatedNamesSuggestionControl : UserControl
  {
    public RelatedNamesSuggestionControl()
    {
      InitializeComponent();
    }
  }
}
