/*
 * Shows the local history as a browsable tree, grouped by date with the newest entries first. The
 * constructor builds a grouped tree model over the filtered history. It subscribes to two change
 * sources, the filter and the history store. Each change saves the new item list and asks for an
 * update, and Update moves that list into the model. Preview, navigation and the action bar all
 * draw on the shared history manager and display. The action bar's two combo boxes stay in step
 * with the filter context and store period properties in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Application.Settings;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Options.OptionsDialog;
using JetBrains.Application.UI.Tooltips;
using JetBrains.Application.UI.TreeModels;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.Application.UI.WindowManagement;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Controls.TreeView;
using JetBrains.DataFlow;
using JetBrains.IDE;
using JetBrains.IDE.Settings;
using JetBrains.IDE.TreeBrowser;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Tree;
using JetBrains.UI.SrcView.Actions.Views;
using JetBrains.Util;
using JetBrains.Application.UI.Controls.Utils;

namespace JetBrains.Psi.Features.UIInteractive.Core.LocalHistory.UI
{
  public class LocalHistoryTreeModelDescriptor : TreeModelBrowserDescriptorPsi
  {
    private readonly IFilteredHistory myFilteredHistory;
    private readonly ILocalHistoryManager myLocalHistoryManager;
    private readonly TreeGroupModel<ILocalHistoryItem> myTreeModel;
    private readonly StructuredPresenter<TreeModelNode, IPresentableItem> myPresenter;
    private readonly ILocalHistoryDisplay myHistoryDisplay;
    /// <summary>
    /// Item list waiting to be applied, written by either change handler and used once by the next
    /// nested-structure Update; null means nothing is waiting.
    /// </summary>
    private IList<ILocalHistoryItem> myItemsReadyForUpdate;

    public LocalHistoryTreeModelDescriptor(Lifetime lifetime, ISolution solution, IUIApplication uiApplication, ITooltipManager tooltipManager, IWindowsHookManager windowsHookManager, JetBrains.Application.UI.Actions.ActionManager.IActionManager actionManager, IFilteredHistory filteredHistory, ILocalHistoryManager historyManager, LocalHistoryGroupings groupings, ILocalHistoryDisplay display) : base(solution, uiApplication, tooltipManager, windowsHookManager, actionManager)
    {
      myHistoryDisplay = display;
      myLocalHistoryManager = historyManager;
      myFilteredHistory = filteredHistory;

      // Only the first grouping that the groupings component exposes is used to build the tree.
      var groupType = groupings.Groupings.First();
      myTreeModel = new TreeGroupModel<ILocalHistoryItem>
      {
        GroupProviders = groupType.Groups,
        Items = filteredHistory.FilteredHistory
      };

      // Nodes are ordered by their data values, not by the nodes themselves, so date groups and
      // history items sort newest first.
      myTreeModel.Comparer = DelegatingComparer<TreeModelNode, object>.Create(source => source.DataValue, new TimeStampEqualityComparer());

      myPresenter = new LocalHistoryTreePresenter();

      filteredHistory.FilteredHistoryChanged.Advise(lifetime, HandleFilteredHistoryChanged);
      // A history change passes on a ToList snapshot of the current filtered history, so the
      // waiting list is a copy taken at that moment.
      historyManager.HistoryChanged.Advise(lifetime, () => HandleFilteredHistoryChanged (filteredHistory.FilteredHistory.ToList()));
    }

    private void HandleFilteredHistoryChanged(IList<ILocalHistoryItem> history)
    {
      myItemsReadyForUpdate = history;
      // Only the list is stored here; the tree model is not changed until the requested update
      // runs through Update.
      RequestUpdate(UpdateKind.NestedStructureUpdate, true);
    }

    public override void Update(UpdateKind updateKind)
    {
      if (updateKind == UpdateKind.NestedStructureUpdate)
      {
        // When no list is waiting, for example on an update that no change handler requested, the
        // current filtered history is read directly; the field is then cleared so a later update
        // cannot apply an old snapshot again.
        myTreeModel.Items = myItemsReadyForUpdate ?? myFilteredHistory.FilteredHistory;
        myItemsReadyForUpdate = null;
      }
      base.Update(updateKind);
    }

    /// <summary>
    /// Sorts in descending order by comparing y to x: for a group with a later date as x,
    /// nodeY.Date.CompareTo(nodeX.Date) is negative, so the later group comes first.
    /// </summary>
    private class TimeStampEqualityComparer : IComparer<object>
    {
      public int Compare(object x, object y)
      {
        var nodeX = x as LocalHistoryByDateGroup;
        if (nodeX != null)
        {
          var nodeY = y as LocalHistoryByDateGroup;
          if (nodeY == null)
            Assertion.Fail("Other node is not a group");

          return nodeY.Date.CompareTo(nodeX.Date);
        }

        var itemX = x as ILocalHistoryItem;
        var itemY = y as ILocalHistoryItem;

        // Values that are neither date groups nor history items compare as equal and keep no
        // defined order.
        if (itemX == null || itemY == null)
          return 0;

        return itemY.TimeStamp.CompareTo(itemX.TimeStamp);
      }
    }

    private class StorePeriodItem : AAutomation
    {
      public StorePeriodItem(string text, LocalHistoryStorePeriod storePeriod)
      {
        Text = text;
        StorePeriod = storePeriod;
      }

      public string Text { get; private set; }

      public LocalHistoryStorePeriod StorePeriod { get; private set; }

      public override string ToString()
      {
        return Text;
      }
    }

    private class FilterItem : AAutomation
    {
      public FilterItem(string text, FilterContext context)
      {
        Text = text;
        Context = context;
      }

      public string Text { get; private set; }

      public FilterContext Context { get; private set; }

      public override string ToString()
      {
        return Text;
      }
    }

    public override bool QuickSearchSupported => true;

    public override PreviewSupport PreviewSupport => PreviewSupport.RightToolPanel;

    public override string ActionBarID => "LocalHistory.ActionBar";

    public override string ContextMenuID => "LocalHistory.ContextMenu";

    public override TreeModel Model => myTreeModel;

    public override StructuredPresenter<TreeModelNode, IPresentableItem> Presenter => myPresenter;

    public override bool ExpandNodeInitially(TreeModelNode modelNode)
    {
      var node = modelNode.DataValue as LocalHistoryByDateGroup;
      // Only the group for today's date starts expanded; earlier days and all non-group nodes
      // start collapsed.
      return node != null && node.Date.Equals(DateTime.Now.Date);
    }

    public override EitherControl PreviewCreateControl(WindowFrame framePreview)
    {
      var contentControl = new ContentControl
      {
        HorizontalAlignment = HorizontalAlignment.Stretch,
        VerticalAlignment = VerticalAlignment.Stretch,
        Background = myHistoryDisplay.ControlBrush
      };
      return contentControl;
    }

    public override void PreviewUpdate(EitherControl previewControl, TreeModelNode modelNode, ref IPresentableItem previewCaption)
    {
			var contentControl = previewControl.Element as ContentControl;
			Assertion.Assert(contentControl != null, "contentControl != null");

			// The preview is reset to an empty panel first, so a null node or a group node shows a
			// blank area rather than the previous item's view.
			contentControl.Content = new StackPanel { Background = myHistoryDisplay.ControlBrush };
      if (modelNode == null)
        return;

      var localHistoryItem = modelNode.DataValue as ILocalHistoryItem;
      if (localHistoryItem == null)
        return;

      // The view comes from the presenter of the provider that recorded the item, so each kind of
      // history entry draws its own preview.
      contentControl.Content = localHistoryItem.OriginatingProvider.Presenter.BuildView(localHistoryItem, myHistoryDisplay);
    }

    public override bool Navigate(TreeModelNode node, JetBrains.Application.UI.PopupLayout.PopupWindowContextSource windowContext, bool transferFocus, TabOptions options = TabOptions.Default)
    {
      var localHistoryItem = node.DataValue as ILocalHistoryItem;

      if (localHistoryItem == null)
        return false;

      // The default action is stored by name in settings; every available action for this item
      // whose Name matches it is run.
      var defaultAction = myLocalHistoryManager.SettingsStore.GetValue<LocalHistorySettingsKey, string>(key => key.DefaultAction);
      var actionManager = mySolution.GetComponent<ILocalHistoryActionManager>();
      var availableActions = actionManager.GetAvailableActions<ILocalHistoryAction>(localHistoryItem);
      var localHistoryActions = availableActions.Where(a => a.Name == defaultAction);
      foreach (var action in localHistoryActions)
        action.Execute(localHistoryItem, myLocalHistoryManager);
      // Returns true for any history item, even when no action matched the stored name.
      return true;
    }

    public override bool CustomizeActionBar(IActionBar actionBar)
    {
      var filterComboBox = new ActionComboBox();
      actionBar.InjectCustom(0, filterComboBox);
      filterComboBox.Items.Add (new FilterItem ("Everything", FilterContext.None));
      filterComboBox.Items.Add (new FilterItem ("Current member", FilterContext.CurrentMember));
      filterComboBox.Items.Add (new FilterItem ("Current type", FilterContext.CurrentType));
      filterComboBox.Items.Add (new FilterItem ("Current file", FilterContext.CurrentFile));
      filterComboBox.Items.Add (new FilterItem ("Current project", FilterContext.CurrentProject));

      // Selects the entry that matches the current filter context before the handler is attached,
      // so setting the initial selection does not write the property back.
      SetCurrentFilter(filterComboBox);

      filterComboBox.SelectionChanged += (sender, args) =>
      {
        // The lifetime check stops selection events that arrive after the browser has ended from
        // writing to the filter.
        if (myLifetime.IsTerminated)
          return;
        myFilteredHistory.FilterContextProperty.Value = ((FilterItem) filterComboBox.SelectedItem).Context;
      };

      // Keeps the combo box in step when the filter context is changed somewhere else.
      myFilteredHistory.FilterContextProperty.Change.Advise(myLifetime, () => SetCurrentFilter(filterComboBox));
      
      actionBar.InjectLabel(0, "Show changes to:", myLifetime, () => filterComboBox.IsDropDownOpen = true);

      var retainHistoryBox = new ActionComboBox();
      actionBar.InjectCustom(0, retainHistoryBox);
      retainHistoryBox.Items.Add (new StorePeriodItem ("1 Day", LocalHistoryStorePeriod.Day));
      retainHistoryBox.Items.Add (new StorePeriodItem ("7 Days", LocalHistoryStorePeriod.Week));
      retainHistoryBox.Items.Add (new StorePeriodItem ("30 Days", LocalHistoryStorePeriod.Month));
      retainHistoryBox.Items.Add (new StorePeriodItem ("6 Months", LocalHistoryStorePeriod.SixMonths));

      SetCurrentStorePeriod(retainHistoryBox);

      retainHistoryBox.SelectionChanged += (sender, args) =>
      {
        if (myLifetime.IsTerminated)
          return;

        var newStorePeriod = ((StorePeriodItem) retainHistoryBox.SelectedItem).StorePeriod;
        var oldStorePeriod = myLocalHistoryManager.StorePeriod.Value;
        // Store periods are compared by enum order, so only a shorter period asks for
        // confirmation; a longer or equal one is applied straight away.
        if (newStorePeriod < oldStorePeriod)
        {
          var result = System.Windows.MessageBox.Show("Reducing history retain period will permanently delete older history. Are you sure you'd like to continue?", "Local History Retain Period", MessageBoxButton.YesNo);
          if (result == MessageBoxResult.No)
          {
            // On No, the box is reset to the stored period, which is still unchanged.
            SetCurrentStorePeriod(retainHistoryBox);
            return;
          }
        }
        myLocalHistoryManager.StorePeriod.Value = newStorePeriod;
      };

      // Keeps the retain-period box in step when the stored period changes elsewhere, including
      // after the value set above.
      myLocalHistoryManager.StorePeriod.Change.Advise(myLifetime, () => SetCurrentStorePeriod(retainHistoryBox));

      actionBar.InjectLabel(0, "Retain history for:", myLifetime, () => retainHistoryBox.IsDropDownOpen = true);

      return true;
    }

    /// <summary>
    /// Selects the first item whose context equals the current filter value; if none matches, the
    /// selection is left as it was.
    /// </summary>
    private void SetCurrentFilter(ActionComboBox filterBox)
    {
      foreach (var item in filterBox.Items.OfType<FilterItem>())
      {
        if (item.Context == myFilteredHistory.FilterContextProperty.Value)
        {
          filterBox.SelectedItem = item;
          break;
        }
      }
    }

    /// <summary>
    /// Same matching as SetCurrentFilter, but against the manager's stored period.
    /// </summary>
    private void SetCurrentStorePeriod(ActionComboBox filterBox)
    {
      foreach (var item in filterBox.Items.OfType<StorePeriodItem>())
      {
        if (item.StorePeriod == myLocalHistoryManager.StorePeriod.Value)
        {
          filterBox.SelectedItem = item;
          break;
        }
      }
    }
  }
}
