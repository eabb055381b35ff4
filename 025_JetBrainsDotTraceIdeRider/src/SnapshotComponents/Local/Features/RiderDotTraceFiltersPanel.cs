/*
 * Builds the Rider frontend filter toolbar for a dotTrace snapshot by overriding the view-model
 * hooks of FiltersPanelBuilder, so that each filter model becomes a Be control. The constructor
 * hands snapshot data to the base, stores its own dependencies, then calls base.Build, which calls
 * the overrides below; the result is kept in Data. Enum, yes/no and analysis-subject filters
 * become buttons that open a modal JetPopupMenu anchored at the clicked component. Toggle, reset
 * and call-tree buttons act directly on click. Button texts, tooltips and enabled states follow
 * data providers bound to Rd properties for the panel's Lifetime.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.UI.Controls.JetPopupMenu;
using JetBrains.Application.UI.Controls.JetPopupMenu.Detail;
using JetBrains.Application.UI.Icons.CommonThemedIcons;
using JetBrains.Collections.Viewable;
using JetBrains.Common.Timeline.Framework.Interface;
using JetBrains.Common.Timeline.Framework.Interface.Theming;
using JetBrains.Common.UI.WPF.Theming;
using JetBrains.Common.Util;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Common.Util.Remoting;
using JetBrains.Common.Util.Units;
using JetBrains.Core;
using JetBrains.DataFlow;
using JetBrains.DotTrace.DataStructures.Extensions;
using JetBrains.DotTrace.DataStructures.Filters;
using JetBrains.DotTrace.DataStructures.Fonts;
using JetBrains.DotTrace.DataStructures.Other;
using JetBrains.DotTrace.DataStructures.Other.Payloads;
using JetBrains.DotTrace.DataStructures.resources.DotTraceCore.ThemedIcons;
using JetBrains.DotTrace.DataStructures.Snapshot;
using JetBrains.DotTrace.Features.Filtration;
using JetBrains.DotTrace.Features.Filtration.InstantiatedFilters;
using JetBrains.DotTrace.Features.Metadata;
using JetBrains.DotTrace.Features.SnapshotComponents.Local.Common.Filters;
using JetBrains.DotTrace.Features.SnapshotSelector.Selectors.DalAdapters;
using JetBrains.DotTrace.Ide.Rider.Helpers;
using JetBrains.IDE.UI;
using JetBrains.IDE.UI.Extensions;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.Host.Features.Services;
using JetBrains.Rider.Model;
using JetBrains.Rider.Model.UIAutomation;
using JetBrains.UI.Icons;
using JetBrains.UI.RichText;
using JetBrains.Util;

namespace JetBrains.DotTrace.Ide.Rider.SnapshotComponents.Local.Features
{
  [SnapshotComponent]
  public class RiderDotTraceFiltersPanel : FiltersPanelBuilder
  {
    /// <summary>
    /// Sentinel key for the "list truncated" popup item; the DescribeItem and ItemClicked handlers
    /// compare against it by reference and skip it.
    /// </summary>
    private static readonly object ourEtcItemKey = new object();
    private readonly ClearFiltersModelBuilder myClearFiltersModelBuilder;
    private readonly IconHostBase myIconHost;
    private readonly IconId myCheckMarkIcon = DotTraceCoreThemedIcons.Checked.Id;
    private readonly JetPopupMenus myJetPopupMenus;

    public const string BeControlId = "DotTraceFiltersPanel";

    /// <summary>
    /// Item limit passed to FixedSizeViewport.CreateFilter, together with the item from
    /// CreateEtcItem, for every enum filter popup.
    /// </summary>
    private const int POPUP_VIEWPORT_SIZE = 30;

    public RiderDotTraceFiltersPanel(
      IDataContainer<IRemotablePair<DataPipeLifetime>> lifetimeContainer,
      ClearFiltersModelBuilder clearFiltersModelBuilder,
      IDataContainer<InstantiatedFilters> instantiatedFilters,
      IconHostBase iconHost,
      IMethodPrinter methodPrinter,
      ICacheProviderContainer<IAccessor<IMetadataReaderMerged>> metadataReaderAccessor,
      JetPopupMenus jetPopupMenus,
      IDataContainer<RawPayloadPresenter> payloadPresenters,
      IAnalysisSubjectContainer descriptorContainer,
      IDataContainer<FilterPresentationMode> threadFilterMode)
      : base(lifetimeContainer.Data.Value, methodPrinter, metadataReaderAccessor, payloadPresenters.Data, descriptorContainer.AnalysisSubjectGroup, instantiatedFilters.Data.IsPerformanceSnapshot, threadFilterMode, null, instantiatedFilters.Data)
    {
      myClearFiltersModelBuilder = clearFiltersModelBuilder;
      myIconHost = iconHost;
      myJetPopupMenus = jetPopupMenus;
      // Must stay after the three assignments above, because Build calls the overrides, which read
      // myIconHost, myJetPopupMenus and myClearFiltersModelBuilder. The cast relies on
      // BuildPanelViewModel returning a BeControl, here a BeBorder.
      Data = (BeControl) base.Build();
    }

    protected override object BuildAnalysisSubjectsViewModel(AnalysisSubjectsModel analysisSubjectsModel)
    {
      // No events button is built for a missing or empty model.
      if (analysisSubjectsModel == null || analysisSubjectsModel.IsEmpty)
        return null;

      var analysisSubjectsFilterButton = new EnumFilterButton("Events", true);

      // While the default subject is chosen, the button shows "All" with the applied flag false;
      // otherwise it shows the current header text with the flag true.
      IDataProvider<AppliedValue> appliedValueProvider =
        CombineEx.Combine(analysisSubjectsModel.HeaderProvider, analysisSubjectsModel.IsDefaultAnalysisSubject)
          .Transform((text, isDefault) => isDefault ? new AppliedValue("All", false, true) : new AppliedValue(text, true, true));
      appliedValueProvider.BindToRd(Lifetime, analysisSubjectsFilterButton.AppliedValue);

      analysisSubjectsFilterButton.Tooltip.Value = analysisSubjectsModel.Tooltip;

      analysisSubjectsFilterButton.OnClick.AdviseNotNull(Lifetime, onClickArgs =>
      {
        myJetPopupMenus.ShowModal(JetPopupMenu.ShowWhen.MouseAnchor, (menuLifetime, menu) =>
        {
          menu.PopupWindowContext = new RiderFrontendComponentPopupWindowContext(onClickArgs.ComponentAnchorId);

          // Keys are FilterItem instances, which the describe and click handlers cast back.
          menu.ItemKeys.AddRange(analysisSubjectsModel.Items);

          menu.DescribeItem.Advise(menuLifetime, e =>
          {
            var filterItem = (FilterItem) e.Key;
            // The sinks live only as long as the menu, so each item's state is read when it is
            // described; no percentage is passed, so subject items show only their payload.
            var isSelectedSink = filterItem.IsSelected.ToSink(menuLifetime);
            FilterPresentationModel nameModel = filterItem.NameModel.Name.ToFilterPresentationModel();
            var payloadValueSink = filterItem.NameModel.FormattedPayload.ToSink(menuLifetime);
            ToPopupItem(e, isSelectedSink.Value, nameModel, payloadValueSink.Value, null);
          });

          // ItemClicked passes the key itself, so clicking selects that subject.
          menu.ItemClicked.Advise(menuLifetime, e => ((FilterItem) e).Select());
        });
      });

      return analysisSubjectsFilterButton;
    }

    protected override object BuildPanelViewModel(ObservableCollection<object> panelItemViewModels)
    {
      BeToolbar panelToolbar = BeControls.GetEmptyGrid(GridOrientation.Row).InToolbar();

      FilterButton clearAllFilterButton = BuildClearAllViewModel();
      panelToolbar.ToolbarItems.Add(clearAllFilterButton);
      var separator = (BeControl) BuildSeparator();
      panelToolbar.ToolbarItems.Add(separator);

      // Toolbar position of the first panel item, after the reset button and separator; collection
      // index i maps to toolbar index startingIndex + i, so an item added at index 0 lands at
      // toolbar index 2.
      int startingIndex = panelToolbar.ToolbarItems.Count;

      // Mirrors Add and Remove on the panel collection into the toolbar; any other action, such as
      // Replace, Move or Reset, throws ArgumentOutOfRangeException.
      panelItemViewModels.CollectionChanged += (sender, args) =>
      {
        switch (args.Action)
        {
          case NotifyCollectionChangedAction.Add:
            var insertIndex = startingIndex + args.NewStartingIndex;
            var insertOffset = 0;
            // Each new item goes right after the previous one, so a batch keeps its order.
            foreach (BeControl item in args.NewItems)
            {
              panelToolbar.ToolbarItems.Insert(insertIndex + insertOffset, item);
              insertOffset++;
            }
            break;
          case NotifyCollectionChangedAction.Remove:
            var removeIndex = startingIndex + args.OldStartingIndex;
            var removeOffset = 0;
            foreach (BeControl item in args.OldItems)
            {
              panelToolbar.ToolbarItems.RemoveAt(removeIndex + removeOffset);
              removeOffset++;
            }
            break;
          default:
            throw new ArgumentOutOfRangeException(args.Action.ToString());
        }
      };

      // Items present before subscription are appended here; the toolbar then holds only the two
      // leading controls, so they start at startingIndex.
      panelToolbar.AddItems(panelItemViewModels.Select(o => (BeControl) o));

      var beborder = new BeBorder(BeShowBorders.Bottom);

      beborder.Content.Value = panelToolbar;
      return beborder;
    }

    protected override object BuildToggleFilterViewModel(FilterItem model)
    {
      var toggleButton = new EnumFilterButton(model.NameModel.Name, false);

      // Toggle buttons show "On" with the applied flag set, or "Off" without it.
      model.IsSelected.Transform(isSelected => !isSelected
          ? new AppliedValue(@"Off", false, true)
          : new AppliedValue(@"On", true, true))
        .BindToRd(Lifetime, toggleButton.AppliedValue);

      toggleButton.Tooltip.Value = model.NameModel.Tooltip;

      toggleButton.OnClick.Advise(Lifetime, id =>
      {
        // Clicking delegates to the item's Select.
        model.Select();
      });

      return toggleButton;
    }

    private FilterButton BuildClearAllViewModel()
    {
      var filterButton = new FilterButton(true);

      filterButton.Icon.Value = myIconHost.Transform(DotTraceCoreThemedIcons.ClearFilters.Id);
      filterButton.Text.Value = @"Reset";
      filterButton.Tooltip.Value = @"Clear All Filters";
      // The sink keeps the latest clear action, so a click runs whatever action the provider
      // currently holds.
      var clearActionSink = myClearFiltersModelBuilder.ClearAllActionProvider.ToSink(Lifetime);
      filterButton.OnClick.Advise(Lifetime, _ => clearActionSink.Value());
      filterButton.ControlId.Value = @"ClearAllFiltersButton";
      // Reset is enabled only while at least one filter is applied.
      myClearFiltersModelBuilder.NumberOfAppliedFilters.Transform(i => i > 0).BindToRd(Lifetime, filterButton.Enabled);

      return filterButton;
    }

    private BeControl CreateEnumFilterViewModel<TKey>(EnumFilterPanelModel<TKey> model)
    {
      var filterButton = new EnumFilterButton(model.Header.Text, true);

      // Maps the selection to an inner provider: empty gives a null provider, one key gives that
      // key's FilteredValuePresenter, and more give a count text, e.g. three keys yield "3 "
      // followed by Header.PluralText.
      IDataProvider<IDataProvider<FilterPresentationModel>> formattedAppliedValueProvider = model.SelectedKeys.Provider.TransformSafe(collection =>
        !collection.IsEmpty()
          ? collection.Count != 1
            ? FilterPresentationModel
              .TextWithTooltip($"{collection.Count} {model.Header.PluralText}")
              .AsDataProvider()
            : model.FilteredValuePresenter(collection.First())
          : DataProviders.Null<FilterPresentationModel>()
      );
      // Flatten follows the inner provider as well, so changes in a single key's presentation also
      // reach the button; a null model means nothing is selected and shows "All".
      IDataProvider<AppliedValue> appliedValueProvider = formattedAppliedValueProvider
        .Flatten()
        .Transform(m => m == null
          ? new AppliedValue("All", false, true)
          : new AppliedValue(m.Text, true, true));
      appliedValueProvider.BindToRd(Lifetime, filterButton.AppliedValue);

      filterButton.Tooltip.Value = model.Header.Tooltip;

      filterButton.OnClick.AdviseNotNull(Lifetime, onClickArgs =>
      {
        myJetPopupMenus.ShowModal(JetPopupMenu.ShowWhen.MouseAnchor, (menuLifetime, menu) =>
        {
          // Caps the visible items with the viewport filter and its trailing warning item; a menu
          // without a Document throws here.
          IMenuItemsFilter fixedSizeViewport
            = FixedSizeViewport.CreateFilter(
              menuLifetime,
              POPUP_VIEWPORT_SIZE,
              CreateEtcItem());
          ((menu.Document ?? throw new NullReferenceException("menu.Document")).ItemsContainer).Filters.Add(menuLifetime, fixedSizeViewport);

          menu.PopupWindowContext = new RiderFrontendComponentPopupWindowContext(onClickArgs.ComponentAnchorId);

          // If the ordered keys are not yet available, the handler returns before adding any
          // items.
          var sink = model.OrderedKeys.ToSink(menuLifetime);
          if (sink.Value == null)
            return;
          // Synthetic first entry whose check mark reflects whether SelectedKeys was empty when
          // the menu opened; choosing it clears SelectedKeys.
          menu.ItemKeys.Add(new NoneValueModel($"All {model.Header.PluralText}", model.SelectedKeys.Count == 0, model.SelectedKeys.Clear));
          menu.ItemKeys.AddRange(sink.Value);

          menu.DescribeItem.Advise(menuLifetime, e =>
          {
            // The warning item already carries the descriptor built in CreateEtcItem.
            if (e.Key == ourEtcItemKey)
              return;
            if (e.Key is NoneValueModel noneValueModel)
            {
              e.Descriptor.Icon = noneValueModel.IsSelected ? myCheckMarkIcon : null;
              e.Descriptor.Text = noneValueModel.Text;
              e.Descriptor.Style = MenuItemStyle.Enabled;
              return;
            }

            // Every other key comes from OrderedKeys, so it is a TKey.
            var key = (TKey) e.Key;
            ToPopupItem(model, key, menuLifetime, e);
          });

          menu.ItemClicked.Advise(menuLifetime, e =>
          {
            if (e == ourEtcItemKey)
              return;
            if (e is NoneValueModel noneValueModel)
            {
              noneValueModel.Clear();
              return;
            }

            var key = (TKey) e;
            EnumKeyModel<TKey> itemModel = model.ItemModelGenerator(key);
            // Selection goes through the per-key item model's SelectOne.
            itemModel.SelectOne();
          });
        });
      });
      return filterButton;
    }

    public BeControl Data { get; }

    private JetPopupMenuItem CreateEtcItem()
    {
      // Bold warning entry; DontDeactivateOnClick keeps the menu open when it is clicked.
      var descriptor = new MenuItemDescriptor(ourEtcItemKey)
      {
        Text = new RichText("Too many items, list truncated", new TextStyle(System.Drawing.FontStyle.Bold)),
        Icon = CommonThemedIcons.Warning.Id,
        Style = MenuItemStyle.DontDeactivateOnClick | MenuItemStyle.Enabled
      };
      return new JetPopupMenuItem(ourEtcItemKey, descriptor);
    }

    /// <summary>
    /// Fixed data for the "All" popup entry: the label, whether it was selected when the menu
    /// opened, and the action that clears the selection.
    /// </summary>
    public class NoneValueModel
    {
      public NoneValueModel(string text, bool isSelected, Action clear)
      {
        Text = text;
        IsSelected = isSelected;
        Clear = clear;
      }

      public string Text { get; }
      public bool IsSelected { get; }
      public Action Clear { get; }
    }

    /// <summary>
    /// Reads the key's name, formatted payload and percentage once, through sinks tied to the menu
    /// lifetime, then fills the descriptor.
    /// </summary>
    private void ToPopupItem<TKey>(EnumFilterPanelModel<TKey> model, TKey key, Lifetime menuLifetime, DescribeItemEventArgs e)
    {
      EnumKeyModel<TKey> itemModel = model.ItemModelGenerator(key);
      NameWithPayloadAndPercentsModel presentationModel = itemModel.PresentationModel;
      var nameSink = presentationModel.Name.ToSink(menuLifetime);
      var payloadValueSink = presentationModel.FormattedPayload.ToSink(menuLifetime);
      var percentsSink = presentationModel.Percent.ToSink(menuLifetime);

      ToPopupItem(e, itemModel.IsSelected, nameSink.Value, payloadValueSink.Value, percentsSink.Value);
    }

    /// <summary>
    /// Checked items get the check-mark icon; a null name falls back to "Value not available".
    /// Items without a payload get MenuItemStyle.None instead of Enabled.
    /// </summary>
    private void ToPopupItem(DescribeItemEventArgs e, bool isSelected, FilterPresentationModel nameModel, [CanBeNull] string payloadValue, Percents? percentsValue)
    {
      e.Descriptor.Icon = isSelected ? myCheckMarkIcon : null;
      e.Descriptor.Text = nameModel?.ToRichText() ?? "Value not available";
      e.Descriptor.ShortcutText = RichPayload(payloadValue, percentsValue);
      e.Descriptor.Style = payloadValue != null ? MenuItemStyle.Enabled : MenuItemStyle.None;
    }

    /// <summary>
    /// Builds the right-hand shortcut text. With a percentage it starts with two spaces. A payload
    /// is drawn in the payload foreground color. The percentage is left-padded to eight characters,
    /// bolded in its own color and followed by "%". Three trailing spaces are added whenever
    /// anything was appended. For example, a payload alone gives the payload plus three spaces.
    /// </summary>
    private static RichText RichPayload(string payloadValue, Percents? percents)
    {
      // Color.Empty is only a placeholder and is never drawn, because the percent text is appended
      // only when a value exists.
      var percentsColor = percents.HasValue ? ColorsConverter.ToGDIColor(ColorsConverter.ToDualColor(percents.GetValueOrDefault()).LightColor) : Color.Empty;

      var result = new RichText();
      if (percents.HasValue)
        result.Append(string.Empty.PadLeft(2));

      if (payloadValue != null)
        result.Append(payloadValue, TextStyle.FromForeColor(TimelineThemeColor.PayloadForeground.LightColor.ToGDIColor()));

      if (percents.HasValue)
        result.Append(percents.ToString().PadLeft(8), new TextStyle(System.Drawing.FontStyle.Bold, percentsColor)).Append(@"%");

      if (!result.IsEmpty)
        result.Append(string.Empty.PadRight(3));

      return result;
    }

    /// <summary>
    /// Returns int.MaxValue for every expander key, so this override sets no top-elements cap.
    /// </summary>
    protected override int EnumFilterTopElementsCount(ExpanderKey filterExpanderKey)
    {
      return int.MaxValue;
    }

    protected override object BuildEnumFilterViewModel<TKey>(ExpanderKey expanderKey, EnumFilterPanelModel<TKey> model)
    {
      return CreateEnumFilterViewModel(model);
    }

    protected override object BuildCallTreeFilterViewModel(ButtonWithIconModel model)
    {
      // The button label comes from the call-tree expander header. When applied, it shows the
      // model's content text; otherwise it shows "All" with both flags false.
      var callTreeHeader = ExpanderKeyCustomization.Header(ExpanderKeys.CallTree);
      var callTreeFilterViewModel = new EnumFilterButton(callTreeHeader, false);

      model.IsApplied
        .Combine(model.Content, (isApplied, text) => isApplied
          ? new AppliedValue(text?.ToString() ?? string.Empty, true, true)
          : new AppliedValue(@"All", false, false))
        .BindToRd(Lifetime, callTreeFilterViewModel.AppliedValue);

      model.Tooltip
        .TransformSafe(t => t.ToString())
        .BindToRd(Lifetime, callTreeFilterViewModel.Tooltip);

      // Clicking clears the call-tree filter instead of opening a menu.
      callTreeFilterViewModel.OnClick.Advise(Lifetime, _ => model.Clear());

      return callTreeFilterViewModel;
    }

    protected override object BuildSeparator()
    {
      return new BeSeparator(GridOrientation.Row);
    }

    /// <summary>
    /// Yes/no filters reuse the enum popup path with bool keys.
    /// </summary>
    protected override object BuildYesNoFilterViewModel(EnumFilterPanelModel<bool> model)
    {
      return CreateEnumFilterViewModel(model);
    }
  }
}
