/*
 * List view whose rows toggle their Included flag on double-click or Space, and which turns
 * dependency display on for members as they become selected and off as they are deselected. Both
 * input paths feed ChangeIncludedForSelected, which either flips every given row or, when the rows
 * disagree, includes them all.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using JetBrains.ReSharper.Refactorings.Common.ViewModels;
using JetBrains.Rider.Model.Refactorings;
using JetBrains.Util;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI
{
  public class ExtractClassContainer : ListView
  {
    public ExtractClassContainer()
    {
      MouseDoubleClick += HandleMouseDoubleClick;
      PreviewKeyDown += HandlePreviewKeyDown;
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
      base.OnRenderSizeChanged(sizeInfo);
      // Reports each render-size change as a Height property change, passing the old and new
      // heights.
      OnPropertyChanged(new DependencyPropertyChangedEventArgs(HeightProperty, sizeInfo.PreviousSize.Height,
                                                               sizeInfo.NewSize.Height));
    }

    private void HandleMouseDoubleClick(object sender, RoutedEventArgs e)
    {
      // Walks up the visual tree from the clicked element; reaching a MenuItem, a Button or the
      // list itself stops the walk without toggling.
      for (DependencyObject obj = (DependencyObject) e.OriginalSource; obj != null; obj = VisualTreeHelper.GetParent(obj))
      {
        if (obj is MenuItem || obj is Button || obj == this)
          break;
        var listViewItem = obj as ListViewItem;
        if (listViewItem != null)
        {
          ChangeIncludedForSelected(new[] {listViewItem.DataContext as RdListViewModelElement}.AsIList());
          break;
        }
      }
    }

    private void HandlePreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Auto-repeat is ignored, so holding Space toggles only once.
      if (e.IsRepeat || e.Key != Key.Space)
        return;
      ChangeIncludedForSelected(SelectedItems.OfType<RdListViewModelElement>().AsIList());
    }

    private void ChangeIncludedForSelected(IList<RdListViewModelElement> selectedItems)
    {
      if (selectedItems.Count == 0)
        return;
      // True when all rows share one state. Example: three included rows give true, and all become
      // excluded; two included and one excluded give false, and all become included.
      bool allChecked = selectedItems.Any(item => item.Included.Value) ^ selectedItems.Any(item => !item.Included.Value);
      foreach (var item in selectedItems)
        item.Included.Value = !allChecked || !item.Included.Value;
    }

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
      base.OnSelectionChanged(e);
      foreach (var obj in e.AddedItems)
      {
        var movableTypeMember = obj as MemberInfoViewElement;
        if (movableTypeMember != null && movableTypeMember.ShowDependencies != null)
          movableTypeMember.ShowDependencies.Value = true;
      }
      foreach (var obj in e.RemovedItems)
      {
        var movableTypeMember = obj as MemberInfoViewElement;
        if (movableTypeMember != null && movableTypeMember.ShowDependencies != null)
          movableTypeMember.ShowDependencies.Value = false;
      }
    }
  }
}
