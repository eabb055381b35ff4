/*
 * Sets the text and images of local history tree nodes. Date groups show a day caption with a
 * change count, and single entries show their name and time.
 */
using System;
using System.Drawing;
using JetBrains.Application.Settings;
using JetBrains.Application.UI.Controls.TreeView;
using JetBrains.Application.UI.Controls.Utils;
using JetBrains.Application.UI.TreeModels;
using JetBrains.DataFlow;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Tree;
using JetBrains.ReSharper.Psi;
using JetBrains.UI.RichText;
using JetBrains.Util;

namespace JetBrains.Psi.Features.UIInteractive.Core.LocalHistory.UI
{
  public class LocalHistoryTreePresenter : TreeModelBrowserPresenter
  {
    public LocalHistoryTreePresenter()
    {
      Present<ILocalHistoryItem>(PresentLocalHistoryItem);
      Present<LocalHistoryByDateGroup>(PresentByDateGroup);
    }

    private void PresentByDateGroup(LocalHistoryByDateGroup value, IPresentableItem item, TreeModelNode structureelement, PresentationState state)
    {
      // The count comes from the tree node, so it reflects the items grouped under this date in
      // the tree.
      var itemsCount = structureelement.GetItemCount();

      var date = value.Date;
      // Today's and yesterday's dates get words; any other date is shown in the short date format.
      if (date.Equals(DateTime.Now.Date))
        item.RichText = "Today";
      else if (date.Equals((DateTime.Now - TimeSpan.FromDays(1)).Date))
        item.RichText = "Yesterday";
      else
        item.RichText = date.ToShortDateString();

      // With 3 items the suffix reads " - 3 changes" and with 1 it reads " - 1 change"; a group
      // with no items gets no suffix.
      if (itemsCount > 0)
      {
        var changesText = "change";
        if (itemsCount > 1)
          changesText = changesText.GetPlural();

        item.RichText.Append(string.Format (" - {0} {1}", itemsCount, changesText), TextStyle.FromForeColor(Color.LightGray));
      }

      // Date groups get no icon.
      item.Images.Clear();
    }

    private void PresentLocalHistoryItem(ILocalHistoryItem value, IPresentableItem item, TreeModelNode structureelement, PresentationState state)
    {
      // An item that is no longer valid is drawn struck through, and the grey time suffix combines
      // that style with italics.
      var fontStyle = value.IsValid() ? FontStyle.Regular : FontStyle.Strikeout;
      item.RichText = new RichText(value.DisplayName.Text, new TextStyle(fontStyle));

      var greyColor = new TextStyle(FontStyle.Italic | fontStyle)
      {
        ForegroundColor = Color.LightGray
      };
      item.RichText.Append(string.Format ("  ({0})", value.TimeStamp.ToShortTimeString()), greyColor);
      // Clearing first means the item's own image is the only icon shown.
      item.Images.Clear();
      item.Images.Add(value.Image);
    }
  }
}
