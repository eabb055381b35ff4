/*
 * Drives a tree of problem nodes and their fixes. Selecting a problem node moves the editor to its
 * syntax node and highlights it. Selecting a fix does the same for the call that the fix belongs
 * to. OnSelected stores the selected item container in the tree's Tag, and OnFixSelected later
 * reads it to move the selection on to the next top-level item. Space toggles check marks.
 * OnGotFocus saves the horizontal scroll offset so that the next scroll change can put it back.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JetBrains.Application.Parts;
using JetBrains.ReSharper.Feature.Services.Navigation;
using JetBrains.ReSharper.Feature.Services.Navigation.NavigationExtensions;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.ReSharper.Refactorings.Common;
using JetBrains.ReSharper.Resources.Shell;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  /// <summary>
  /// Interaction logic for PullToolView.xaml
  /// </summary>
  public partial class PullToolView : UserControl
  {
    /// <summary>
    /// Backing store for Usages. It is registered with no change callback, so setting it only
    /// updates bindings.
    /// </summary>
    public static readonly DependencyProperty UsagesProperty =
      DependencyProperty.Register("Usages", typeof (System.Collections.IEnumerable), typeof (PullToolView), new FrameworkPropertyMetadata((PropertyChangedCallback) null));

    /// <summary>
    /// Set when the view gets focus and cleared by the first scroll change that follows, so only
    /// that one change restores the saved offset.
    /// </summary>
    private bool myResetScroll;
    /// <summary>
    /// Horizontal offset captured in OnGotFocus and restored by TreeViewScrollViewerScrollChanged.
    /// </summary>
    private double myScrollPosition;
    private ScrollViewer myTreeView;

    public PullToolView()
    {
      InitializeComponent();
    }

    [Bindable(true)]
    public IEnumerable<ProblemNodePresentation> Usages
    {
      get { return (IEnumerable<ProblemNodePresentation>) GetValue(UsagesProperty); }
      set { SetValue(UsagesProperty, value); }
    }

    private void OnFixSelected(object sender, RoutedEventArgs e)
    {
      // Depends on OnSelected having stored the selected TreeViewItem container in the tree's Tag;
      // without it nothing happens.
      TreeView allItems = FindName("AllItems") as TreeView;
      if (allItems == null)
        return;
      var item = allItems.Tag as TreeViewItem;
      if (item == null)
        return;
      if (allItems != null)
      {
        // For example, an item at position 2 of 5 gives index 3. A data item not found among the
        // top-level Items makes IndexOf return -1, so index is 0 and the first item is selected.
        int index = allItems.Items.IndexOf(item.DataContext) + 1;
        // When the current item is the last one, index equals Count and the selection stays as it
        // is.
        if (index < allItems.Items.Count && index >= 0)
        {
          var nextItem = allItems.Items.GetItemAt(index) as ProblemNodePresentation;
          if (nextItem != null)
            nextItem.IsSelected = true;
        }
      }
    }

    /// <summary>
    /// The new selection is highlighted first, and the previous selection's highlight is cleared
    /// afterwards.
    /// </summary>
    private void SelectedChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      var allItems = sender as TreeView;
      if (allItems == null)
        return;

      var fixPresentation = allItems.SelectedItem as FixPresentation;
      if (fixPresentation == null)
      {
        ProblemNodePresentation presentation = allItems.SelectedItem as ProblemNodePresentation;
        DependencyObject item = allItems.ItemContainerGenerator.ContainerFromItem(presentation);
        if (presentation != null)
        {
          Navigate(presentation);
          presentation.IsHiglighted = true;
        }
        var itemPanel = FindName("ItemsPanelBorder") as Border;
        if (itemPanel != null)
          itemPanel.Visibility = Visibility.Collapsed;
      }
      else
      {
        // Navigation happens only when the call is not already highlighted, so moving between
        // fixes of the same call does not jump again.
        if (!(fixPresentation.CallPresentation.IsHiglighted))
        {
          Navigate(fixPresentation.CallPresentation);
          fixPresentation.CallPresentation.IsHiglighted = true;
        }
        var button = FindName("Expander") as Button;
        if (button != null)
          button.Visibility = Visibility.Collapsed;
      }
      // The previous problem node, or the call behind the previous fix, loses its highlight.
      var old = e.OldValue as ProblemNodePresentation;
      if (old != null)
        old.IsHiglighted = false;

      var fix = e.OldValue as FixPresentation;
      if (fix != null)
        fix.CallPresentation.IsHiglighted = false;
    }

    /// <summary>
    /// Space toggles the check mark of the selected node or fix. A disabled problem node ignores it
    /// and leaves the key unhandled.
    /// </summary>
    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key != Key.Space)
        return;
      var tree = (TreeView)sender;
      object selectedItem = tree.SelectedItem;
      var node = selectedItem as ProblemNodePresentation;
      if (node != null)
      {
        if (!node.Enabled)
          return;
        node.IsChecked = !node.IsChecked;
      }
      else
      {
        var fix = selectedItem as FixPresentation;
        if (fix != null)
          fix.IsChecked = !fix.IsChecked;
      }
      // Marking the key handled keeps the TreeView from also processing Space.
      e.Handled = true;
    }

    /// <summary>
    /// Runs through the reentrancy guard and under a read lock. When the syntax node is missing or
    /// invalid, the presentation gets error text and is disabled, so Space no longer toggles it.
    /// </summary>
    private void Navigate(ProblemNodePresentation callPresentation)
    {
        Shell.Instance.GetComponent<JetBrains.Application.Threading.IThreading>().ReentrancyGuard.ExecuteOrQueue("GuardedExecute", delegate
        {
          ReadLockCookie.Execute(() =>
          {
            ITreeNode node = callPresentation.ProblemNode.TreeNode;
            if (node != null && node.IsValid())
            {
              node.NavigateToNode(false);
            }
            else
            {
              callPresentation.AdditionalText = "Node is invalid";
              callPresentation.HasError = true;
              callPresentation.Enabled = false;
            }
          });
        });
    }

    private void OnSelected(object sender, RoutedEventArgs e)
    {
      var parent = FindName("AllItems") as TreeView;
      if (parent == null)
        return;
      // OnFixSelected later reads this container to find the next item.
      parent.Tag = e.OriginalSource;
      var target = e.OriginalSource as TreeViewItem;
      if (target != null)
      {
        target.Focus();
      }
    }

    private void OnGotFocus(object sender, RoutedEventArgs e)
    {
      if (myTreeView == null)
        myTreeView = FindName("AllItems") as ScrollViewer;
      if (myTreeView != null)
      {
        // From here, scroll changes are routed to the handler that restores myScrollPosition.
        myTreeView.ScrollChanged += TreeViewScrollViewerScrollChanged;
        myResetScroll = true;
        myScrollPosition = myTreeView.HorizontalOffset;
      }
    }

    private void TreeViewScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
    {
      // Only the first scroll change after focus restores the offset; every later change is left
      // alone.
      if (myResetScroll)
        myTreeView.ScrollToHorizontalOffset(myScrollPosition);

      myResetScroll = false;
    }
  }
}
