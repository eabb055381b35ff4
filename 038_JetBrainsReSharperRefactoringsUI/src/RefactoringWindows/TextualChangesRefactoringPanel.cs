/*
 * Renders the rename step that asks whether comments and string literals are renamed too, and
 * which of those text occurrences to change. The check box and the occurrences panel are both
 * bound to the view model's ChangeTextOccurrences value. The check box toggles that value, and the
 * panel is enabled only while it is true. The descriptor is filled once from ActualOccurrences at
 * render time. Checking a row writes the result into that marker's Included flag.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Automation;
using JetBrains.Application.UI.BindableLinq;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls.BulbMenu.Anchoring;
using JetBrains.Application.UI.Controls.ResultList;
using JetBrains.Application.UI.Controls.ResultView;
using JetBrains.Application.UI.Controls.TreeGrid.Helpers;
using JetBrains.Application.UI.TreeModels;
using JetBrains.Application.UI.TreeModels.Impl;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.DataFlow;
using JetBrains.IDE.TreeBrowser;
using JetBrains.Platform.UIInteractive.Ide.TreeGridBrowser;
using JetBrains.ReSharper.Daemon.CSharp.Stages;
using JetBrains.ReSharper.Daemon.Impl.FixingRequestCache;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Feature.Services.Tree;
using JetBrains.ReSharper.Feature.Services.Tree.SectionsManagement;
using JetBrains.ReSharper.Feature.Services.Tree.TreePsiBrowser;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Refactorings.Rename;
using JetBrains.ReSharper.Refactorings.Rename.WorkflowPages.Impl;
using JetBrains.ReSharper.Refactorings.UI.CommonUI.PreviewPanel;
using JetBrains.ReSharper.Refactorings.UI.CommonUI.TreeBrowser;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.TextControl;
using JetBrains.UI.BindableControl;
using JetBrains.UI.PreviewControl;
using JetBrains.UI.PropertyGrid;
using JetBrains.UI.SrcView.Automation;
using JetBrains.Util;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  [View(ViewKind.Light)]
  public class TextualChangesRefactoringPanel : ViewControl<TextualChangesViewModel>
  {
    protected override UIElement OnRenderView(Lifetime lifetime, TextualChangesViewModel automation)
    {
      var stackPanel = new StackPanel() {Orientation = Orientation.Vertical};

      // The underscore in the content makes R the check box's access key.
      var doRenameCheckBox = new CheckBox()
        {
          Name = "DoRenameCheckBox",
          Content = "_Rename usages in comments and string literals",
          Margin = new Thickness(0, 0, 0, 10)
        };

      var textsAreChangedcheckBinding = new Binding("ChangeTextOccurrences.Value") {Source = automation, Mode = BindingMode.TwoWay};
      doRenameCheckBox.SetBinding(ToggleButton.IsCheckedProperty, textsAreChangedcheckBinding);

      stackPanel.Children.Add(doRenameCheckBox);
      var textualChangesDescriptor = new TextualChangesDescriptor(automation.Solution);

      var panel = new TextOccurrencesPanel(lifetime, textualChangesDescriptor) {VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Stretch};
      // Binding IsEnabled to the same path means that clearing the check box greys out the whole
      // occurrence list.
      var enabledBinding = new Binding("ChangeTextOccurrences.Value") { Source = automation, Mode = BindingMode.TwoWay };
      panel.SetBinding(UIElement.IsEnabledProperty, enabledBinding);
      stackPanel.Children.Add(panel);

      // The descriptor receives the view model's own marker objects, so the Included changes made
      // by the handler below land on the markers the view model keeps.
      textualChangesDescriptor.UpdateChanges(automation.ActualOccurrences);

      NodeCheckedStateChangedEventHandler handler = (sender, args) =>
        {
          if (args.Node.DataValue is TextOccurrenceRenameMarker marker)
          {
            // A null Current leaves Included unchanged. Rows whose data value is not a rename
            // marker are ignored.
            if (args.Current != null)
              marker.Included = args.Current.Value;
          }
        };
      panel.CheckedStateChanged += handler;
      // Unsubscribing when the render lifetime ends stops the panel from keeping the handler and
      // its captured markers.
      lifetime.AddAction(() => panel.CheckedStateChanged -= handler);

      ForceSystemThemeHack.Apply(lifetime, Shell.Instance.GetComponent<IThreading>(), this);

      return stackPanel;
    }
  }
}
