/*
 * Code-behind for a tree grid listing pull-parameter problem nodes and their fixes. Selecting an
 * item navigates the editor to its code under a read lock and collapses a named panel or button.
 * Space toggles the check state of the focused call or change-signature fix. The control also
 * exposes a PropertyChanged event for its bindings.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JetBrains.Annotations;
using JetBrains.ReSharper.Feature.Services.Navigation.NavigationExtensions;
using JetBrains.ReSharper.Refactorings.Common;
using JetBrains.ReSharper.Refactorings.PushPullTool;
using JetBrains.ReSharper.Refactorings.PushPullTool.Fixes;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.Controls.TreeGrid;
using JetBrains.UI.Extensions;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  public partial class PullParameterTreeGridView
  {
    public PullParameterTreeGridView(PullParameterSession session)
    {
      // Usages is filled before InitializeComponent, so XAML bindings see the full list when they
      // first evaluate.
      Usages = session.RootItems.Select(item => item.Presentation).ToList();
      InitializeComponent();
      var list = FindName("AllItems") as TreeGridView;
      // The selection handler is attached to the grid named AllItems in XAML.
      list.SelectedItems.Added += OnSelectedItemAdded;
    }

    public List<ProblemNodePresentation> Usages { get; set; }

    private void OnFixSelected(object sender, RoutedEventArgs e)
    {
      var list = FindName("AllItems") as TreeGridView;
    }

    private TreeViewItem FindNext(TreeViewItem selectedTreeViewItem)
    {
      var parentCallItem = selectedTreeViewItem.FindVisualAncestor<TreeViewItem>();

      if (parentCallItem == null)
      {
        var treeView = selectedTreeViewItem.FindVisualAncestor<TreeView>();
        if (treeView == null) return null;
      }

      return null;
    }

    private void OnSelectedItemAdded(object item)
    {
      // A fix navigates to the call it belongs to and hides the Expander button. A bare problem
      // node navigates to itself and hides ItemsPanelBorder.
      var fixPresentation = item as FixPresentation;
      if (fixPresentation == null)
      {
        var callPresentation = item as ProblemNodePresentation;
        if (callPresentation == null) return;
        Navigate(callPresentation);

        var button = FindName("ItemsPanelBorder") as Border;
        if (button == null) return;
        button.Visibility = Visibility.Collapsed;
      }
      else
      {
        Navigate(fixPresentation.CallPresentation);

        var button = FindName("Expander") as Button;
        if (button == null) return;
        button.Visibility = Visibility.Collapsed;
      }
    }

    private void Navigate(ProblemNodePresentation callPresentation)
    {
      // The tree node is read under a read lock. Navigation happens only when the node still
      // exists and is valid, so stale results are skipped.
      ReadLockCookie.GuardedExecute(() =>
      {
        var node = callPresentation.ProblemNode.TreeNode;
        if (node != null && node.IsValid())
        {
          node.NavigateToTreeNode(false);
        }
      });
    }

    //handles keeping the selected items expanded.
    private void OnSelected(object sender, RoutedEventArgs e)
    {
      {
        var treeView = FindName("AllItems") as TreeView;
        if (treeView == null) return;

        // Tag keeps the element most recently selected in the tree.
        treeView.Tag = e.OriginalSource;
        if (e.OriginalSource is TreeViewItem)
        {
          (e.OriginalSource as TreeViewItem).IsExpanded = true;
          (e.OriginalSource as TreeViewItem).Focus();
        }
      }
    }


    /// <summary>
    /// Runs in the preview phase, so Space is consumed before the grid's own handling.
    /// </summary>
    private void OnTreeGridPreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key != Key.Space)
        return;

      var treeGrid = (TreeGridView) sender;
      var focusedItem = treeGrid.FocusedItem;
      var callPresentation = focusedItem as CallPresentation;
      if (callPresentation != null)
      {
        // Only CallPresentation and ChangeSignatureFixPresentation can be toggled. Any other
        // focused item is left unchanged, but the key is still marked handled.
        callPresentation.IsChecked = !callPresentation.IsChecked;
      }
      else
      {
        var fixPresentation = focusedItem as ChangeSignatureFixPresentation;

        if (fixPresentation != null)
        {
          fixPresentation.IsChecked = !fixPresentation.IsChecked;
        }
      }
      e.Handled = true;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    public void OnPropertyChanged(string propertyName)
    {
      var handler = PropertyChanged;
      if (handler != null)
        handler(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
