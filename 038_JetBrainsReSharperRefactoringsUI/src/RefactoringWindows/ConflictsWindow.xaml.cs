/*
 * WPF view for the conflicts view model. Buttons carry a signal view model in their Tag, and
 * clicking one fires that signal's Click.
 */
using System.Windows;
using System.Windows.Controls;
using JetBrains.Application.UI.Automation;
using JetBrains.Rider.Model.Refactorings;
using JetBrains.UI;
using Application = System.Windows.Application;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  [View(ViewKind.WPFView)]
  public partial class ConflictsWindow : IView<RdConflictsViewModel>
  {
    public ConflictsWindow()
    {
      InitializeComponent();
    }

    private void Click(object sender, RoutedEventArgs e)
    {
      // A sender that is not a Button, or a Tag of any other type, is ignored.
      var button = sender as Button;
      if (button != null)
      {
        var description = button.Tag as RdSignalWithDescriptionViewModel;
        if (description != null)
          description.Click.Fire();
      }
    }
  }
}
