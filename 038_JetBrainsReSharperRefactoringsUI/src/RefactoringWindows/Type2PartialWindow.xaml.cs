/*
 * Small-window view for RdType2PartialViewModel whose constructor loads its XAML layout.
 * Hyperlinks in that layout pass their clicks to the view model by firing the signal held in their
 * Tag.
 */
using JetBrains.Application.UI.Automation;
using JetBrains.Application.UI.Components.Theming;
using JetBrains.Core.Properties;
using JetBrains.Rider.Model.Refactorings;
using JetBrains.ReSharper.Refactorings.UI;
using JetBrains.UI.PopupLayout;
using System.Windows.Controls;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  [View(ViewKind.SmallWindow)]
  public partial class Type2PartialWindow : UserControl, IView<RdType2PartialViewModel>
  {
    public Type2PartialWindow()
    {
      InitializeComponent();
    }

    private void Hyperlink_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
      var link = sender as System.Windows.Documents.Hyperlink;
      if (link == null)
        return;

      // The Tag must hold an RdSignalWithDescriptionViewModel. A sender that is not a hyperlink,
      // or any other Tag, turns the click into a no-op.
      var model = link.Tag as RdSignalWithDescriptionViewModel;
      if (model == null)
        return;
      model.Click.Fire();
    }
  }
}
