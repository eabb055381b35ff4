/*
 * Builds the Top Methods panel of a snapshot view as a Rider control tree. The panel stacks a
 * search box, a toolbar (follow call tree, hide system functions, sort switch), a table header,
 * and a list with a progress indicator. Each new methods list from the model clears the node id
 * map, registers a fresh data rule provider, and refills the list. The list's row factory then
 * runs: it records each row in the id map, binds double-click navigation, and renders one rich
 * text line. The finished grid is published through Data for the snapshot view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.UI.ActionsRevised.Loader;
using JetBrains.Application.UI.ActionSystem.ToolbarActions;
using JetBrains.Collections;
using JetBrains.Collections.Viewable;
using JetBrains.Common.Timeline.Framework.Interface.Theming;
using JetBrains.Common.UI.WPF.Theming;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DataFlow;
using JetBrains.DotTrace.Common.Util;
using JetBrains.DotTrace.Common.Util.Helpers;
using JetBrains.DotTrace.DataStructures.Navigation;
using JetBrains.DotTrace.DataStructures.Other;
using JetBrains.DotTrace.DataStructures.Snapshot;
using JetBrains.DotTrace.DataStructures.resources;
using JetBrains.DotTrace.DataStructures.resources.DotTraceCore.ThemedIcons;
using JetBrains.DotTrace.Features.Actions.TopMethods;
using JetBrains.DotTrace.Features.SnapshotComponents.Local.Common.CallTree;
using JetBrains.DotTrace.Features.TopMethods;
using JetBrains.DotTrace.Features.Util;
using JetBrains.DotTrace.Ide.Rider.CallTree;
using JetBrains.DotTrace.Ide.Rider.Features.Util;
using JetBrains.DotTrace.Ide.Rider.Helpers;
using JetBrains.DotTrace.Ide.Rider.Helpers.Actions;
using JetBrains.DotTrace.Ide.Rider.ShellComponents;
using JetBrains.IDE.UI;
using JetBrains.IDE.UI.Extensions;
using JetBrains.IDE.UI.Extensions.Properties;
using JetBrains.Rider.Model;
using JetBrains.IDE.UI.Services.ContextMenu;
using JetBrains.Rider.Model.UIAutomation;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.Host.Features.Actions;
using JetBrains.UI.RichText;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.DotTrace.Ide.Rider.SnapshotComponents.Local.Features;
 
[SnapshotComponent]
public class RiderDotTraceTopMethods
{
  /// <summary>
  /// Used both as the ListEvents id and as the key under which the data rule provider is
  /// registered, so the two must stay equal.
  /// </summary>
  public const string BeControlId = "DotTraceTopMethods";
  /// <summary>
  /// Only the first 100 items of each methods list are shown; a list of 250 methods displays 100
  /// rows.
  /// </summary>
  private const int MaxShowingTopMethodsCount = 100;
  /// <summary>
  /// Maps list row ids to their item models; CurrentTopMethodsDataRuleProvider reads it to resolve
  /// rows back to methods.
  /// </summary>
  private readonly IdMap<MethodsListItemModel> myIdMap = new IdMap<MethodsListItemModel>();
  private static readonly ILogger ourLogger = Logger.GetLogger<RiderDotTraceTopMethods>();
  /// <summary>
  /// Root grid of the panel, handed to SnapshotViewBuilder.
  /// </summary>
  public BeGrid Data { get; }

  public RiderDotTraceTopMethods(Lifetime lifetime,
    RiderActionGroupHost riderActionGroupHost,
    SnapshotDataRulesProvider snapshotDataRulesProvider,
    ITopMethodsModel topMethodsModel,
    INavigateToCode toCodeNavigation,
    IActionDefs actionDefs,
    IconHostBase iconHost,
    RiderActionGroupHost actionHost,
    CallTreePanelModel callTreePanelModel)
  {
    var mainGrid = BeControls.GetEmptyGrid();
    topMethodsModel.IsActive.Value = true;
    var topMethodsPanel = BeControls.GetEmptyGrid().InToolbar();

    /* FollowCallTreeButton */
    var followCallTreeButton = BeControls.GetToggleButton(
      BeControls.GetIcon(DotTraceCoreThemedIcons.Linked.Id, iconHost),
      lifetime, UIResources.FollowSelectionButtonTooltip);
    // Two-way binding, so the toggle and the model's FollowCallTree value mirror each other.
    topMethodsModel.FollowCallTree.BindTwoWayRd(lifetime, followCallTreeButton.IsChecked);
    topMethodsPanel.ToolbarItems.Add(followCallTreeButton);
    var hideSystemFunctionsButton = HideSystemFunctionsProperty(lifetime, topMethodsModel)
      .GetBeIconToggleButton(lifetime, BeControls.GetIcon(DotTraceCoreThemedIcons.NoSystemCode.Id, iconHost));
    hideSystemFunctionsButton.Tooltip.Value = UIResources.HideSystemFunctionsButtonTooltip;
    topMethodsPanel.AddItem(hideSystemFunctionsButton);
    
    topMethodsPanel.AddItem(new BeSeparator(GridOrientation.HORIZONTAL));
    // Each row reads this value only when it is created (in the row factory), choosing which
    // payload comes first and in bold.
    var sortByTotal = topMethodsModel.SortByTotal.ToPropertyTwoWay(lifetime, "SortByTotalPayloadProperty");
    topMethodsPanel.AddItem(TopMethodsSorterSwitch(lifetime, topMethodsModel));

    var searchbox = CreateSearchBox(lifetime, topMethodsModel);
    var headerGrid = BeControls.GetEmptyGrid(GridOrientation.VERTICAL)
      .AddElement(searchbox, BeSizingType.FILL_SIZE_PROPORTIONALLY)
      .AddElement(topMethodsPanel, BeSizingType.FACTION_FIXED);
    mainGrid.AddElement(headerGrid, BeSizingType.FILL_SIZE_PROPORTIONALLY);
    
    BeBorder topMethodsTableHeader = CommonParts.TableHeader(lifetime, topMethodsModel.RootMethodName, DataProviders.False, "Top Methods");
    mainGrid.AddElement(topMethodsTableHeader, BeSizingType.FILL_SIZE_PROPORTIONALLY);

    // Backing collection for the list; clearing or adding items here creates and removes rows.
    var methodItems = new ListEvents<MethodsListItemModel>(lifetime, BeControlId);
    // Row factory: registers the model under the row's lifetime, so its id-map entry and
    // double-click subscription end with the row.
    var topMethodsList = methodItems.GetBeList(lifetime, new PresentListLine<MethodsListItemModel>((nodeLifetime, modelNode, listProps) =>
    {
      ILoggerEx.Trace(ourLogger, "CreateNode " + PrintNode(modelNode));
      var nodeId = myIdMap.AddNode(nodeLifetime, modelNode);
      BindDoubleClick(nodeLifetime, listProps.Signal, modelNode, toCodeNavigation);
      var nodeGrid = BuildNodeGrid(modelNode, sortedByTotal: sortByTotal.Value);
      // The row id lets context menu and data rules map the selected row back to its model through
      // myIdMap.
      listProps.Id.Value = nodeId;
      return new List<BeControl> {nodeGrid};
    }), new TreeConfiguration().WithContextMenu(actionHost, ActionDefEx.GetActionId<TopMethodsContextMenu>(actionDefs), null));

    topMethodsList.EmptyText.Value = "Loading...".ToModelRichText();
    // A null NoItemsText falls back to "Loading...", so the list never shows an empty placeholder.
    topMethodsModel.NoItemsText.BindToRd(lifetime, topMethodsList.EmptyText,
      (_, s) => (s ?? "Loading...").ToModelRichText());
 
    // ProgressSource may be null; the spinner then depends only on the top methods model's
    // progress, with False standing in for the missing call tree progress.
    var progressModel = callTreePanelModel.ProgressSource?.CreateProgressModel();
    mainGrid.AddElement(topMethodsList
      .WithIndefiniteProgress(lifetime, topMethodsModel.ProgressModel.DeferredInProgress.Or(progressModel?.DeferredInProgress ?? DataProviders.False)), 
      BeSizingType.FACTION_FIXED);

    // Runs for each new MethodListModel, with modelLifetime bounding that model's registrations.
    topMethodsModel.MethodsListModel.SubscribeWithLifetimeSafe(lifetime, handler: (Lifetime modelLifetime, MethodListModel model) =>
    {
      // Cleared before the rows are replaced, so ids of the previous list cannot resolve to stale
      // models.
      myIdMap.Clear();
      ILoggerEx.Trace(ourLogger, "MethodsListModel updated");

      var contextCalculator = new CurrentTopMethodsDataRuleProvider(topMethodsModel, myIdMap);
      // Registered for modelLifetime, so each provider stays only as long as the list it was built
      // for.
      snapshotDataRulesProvider.RegisterDataRuleProvider(modelLifetime, BeControlId, contextCalculator.GetDataRules);
      
      methodItems.Clear();
      methodItems.AddRange(model.Items.Take(MaxShowingTopMethodsCount));
    });

    Data = mainGrid;
  }

  /// <summary>
  /// The button flips SortByTotal on click. Its label shows the current sort key in bold first.
  /// With SortByTotal true and no hover it reads "Total↓ / Own time". On hover it reads "Total ⇄
  /// Own time", hinting at the swap. Each word is coloured with its payload colour.
  /// </summary>
  private static BeButton TopMethodsSorterSwitch(Lifetime lifetime, ITopMethodsModel topMethodsModel)
  {
    var text = new RichText().GetBeRichText();
    
    var sortSwitch = BeControls.GetButton(text, lifetime, () => topMethodsModel.SortByTotal.Value = !topMethodsModel.SortByTotal.Value);
    var isMouseOverProperty = sortSwitch.IsMouseOver.ToDataProvider(lifetime);
    var own = new Pair<string, DualColor>("Own", TimelineThemeColor.OwnPayloadForeground.ToDualColor());
    var total = new Pair<string, DualColor>("Total", TimelineThemeColor.PayloadForeground.ToDualColor());
    var switchText = topMethodsModel.SortByTotal.Combine(isMouseOverProperty, (sortByTotal, isMouseOver) =>
    {
      var parts = new List<RichStringModel>();
      var first = sortByTotal ? total : own;
      var second = sortByTotal ? own : total;
      parts.Add(new RichStringModel(first.First, first.Second, fontStyle: FontStyle.BOLD));
      if (isMouseOver)
        parts.AppendPlainText(" ⇄ ", effectStyle: EffectStyle.NONE);
      else
      {
        parts.Add(new RichStringModel("↓", fontStyle: FontStyle.BOLD));
        parts.AppendPlainText(" / ", effectStyle: EffectStyle.NONE);
      }

      parts.Add(new RichStringModel(second.First, second.Second));
      parts.AppendPlainText(" time", effectStyle: EffectStyle.NONE);
      return new RichTextModel(parts);
    });
    
    switchText.BindToRd(lifetime, text.Text);
    return sortSwitch;
  }

  private static Property<bool> HideSystemFunctionsProperty(Lifetime lifetime, ITopMethodsModel topMethodsModel)
  {
    return TwoWayModelProperty(lifetime, "ShowSystemFunctions", topMethodsModel.HideSystemFunctionsButtonState, topMethodsModel.HideSystemFunctionsButtonCallback);
  }

  /// <summary>
  /// Creates a property fed by provider values. When the property reports a change that carries a
  /// new value, onChange is called with it. Change events without a new value are ignored.
  /// </summary>
  private static Property<T> TwoWayModelProperty<T>(Lifetime lifetime, string id, IDataProvider<T> provider, Action<T> onChange)
  {
    var result = new Property<T>(lifetime, id);
    provider.FlowIntoProperty(lifetime, result);
    result.Change.Advise_NoAcknowledgement(lifetime, args =>
    {
      if (args.HasNew) 
        onChange(args.New);
    });
    return result;
  }

  /// <summary>
  /// The box starts from the model's Search value, with null shown as empty. Every edit is then
  /// written back to the model.
  /// </summary>
  private static JetBrains.Rider.Model.UIAutomation.BeSearchBox CreateSearchBox(Lifetime lifetime, ITopMethodsModel topMethodsModel)
  {
    var searchbox = new JetBrains.Rider.Model.UIAutomation.BeSearchBox(Place.RIGHT);
    searchbox.Text.Value = topMethodsModel.Search.Value ?? string.Empty;
    searchbox.Text.Advise(lifetime, s => { topMethodsModel.Search.Value = s; });
    return searchbox;
  }

  private void BindDoubleClick(Lifetime nodeLifetime, SimpleSignal doubleClick, MethodsListItemModel modelNode,
    INavigateToCode toCodeNavigation)
  {
    // Navigation happens only when CanNavigate accepts the method's Fuid; otherwise the
    // double-click does nothing.
    doubleClick.Advise(nodeLifetime, () =>
    {
      if (toCodeNavigation.CanNavigate(modelNode.Fuid))
        toCodeNavigation.Navigate(modelNode.Fuid);
    });
  }

  /// <summary>
  /// Renders one row as rich text: a bold percent coloured by its value, the short name, " • ",
  /// then both payloads and, if present, " • " and the full name. The primary payload is bold; with
  /// sortedByTotal true a row reads like "  P %  Name • total / own". The "/" is added only when
  /// the secondary payload is non-null.
  /// </summary>
  private BeControl BuildNodeGrid(MethodsListItemModel modelNode, bool sortedByTotal)
  {
    // Theme colour with a default ColorId for ordinary methods; system methods switch to the
    // system frame colour.
    AbstractColor defaultColor = new ThemeColorId(default(ColorId));
    if (modelNode.IsSystem)
      defaultColor = TimelineThemeColor.SystemFrameForeground.ToDualColor();
    var globalEffectStyle = EffectStyle.NONE;

    var richText = new RichTextModel(new List<RichStringModel>());
    var percents = modelNode.Percents;
    var color = percents.ToDualColor();
    var percentsString = new RichStringModel($"  {percents} %  ", color, effectStyle: globalEffectStyle, fontStyle: FontStyle.BOLD);
    richText.Parts.Add(percentsString);

    
    richText.Parts.AppendFormattedText(modelNode.NamePair.ShortName, defaultColor, globalEffectStyle);
    richText.Parts.AppendPlainText(" • ", defaultColor, globalEffectStyle);
    if (sortedByTotal)
    {
      PrintTotalPayload(modelNode, true, richText, globalEffectStyle);
      if (modelNode.OwnPayloadFormatted != null)
        richText.Parts.AppendPlainText(" / ", defaultColor, globalEffectStyle);
      PrintOwnPayload(modelNode, false, globalEffectStyle, richText);
    }
    else
    {
      PrintOwnPayload(modelNode, true, globalEffectStyle, richText);
      if (modelNode.TotalPayloadFormatted != null)
        richText.Parts.AppendPlainText(" / ", defaultColor, globalEffectStyle);
      PrintTotalPayload(modelNode, false, richText, globalEffectStyle);
    }
    
    if (modelNode.NamePair.HasFullName)
    { 
      richText.Parts.AppendPlainText(" • ",defaultColor,globalEffectStyle);
      richText.Parts.AppendFormattedText(modelNode.NamePair.FullName, defaultColor, globalEffectStyle);
    }

    return BeControls.GetAutoGrid(GridOrientation.VERTICAL).AddElement(richText.GetBeRichText(), BeSizingType.FILL_SIZE_PROPORTIONALLY);
  }
  

  private static void PrintTotalPayload(MethodsListItemModel modelNode, bool isBold, RichTextModel richText,
    EffectStyle globalEffectStyle)
  {
    PrintPayload(richText, modelNode.TotalPayloadFormatted, TimelineThemeColor.PayloadForeground, isBold,
      globalEffectStyle);
  }

  private static void PrintOwnPayload(MethodsListItemModel modelNode, bool isBold, EffectStyle globalEffectStyle,
    RichTextModel richText)
  {
    PrintPayload(richText, modelNode.OwnPayloadFormatted, TimelineThemeColor.OwnPayloadForeground, isBold,
      globalEffectStyle);
  }

  /// <summary>
  /// A null formatted payload adds nothing, so a method lacking own or total time shows only the
  /// other one.
  /// </summary>
  private static void PrintPayload(RichTextModel richText, string formattedPayload,
    DualThemeColor payloadForeground, bool isBold, EffectStyle globalEffectStyle)
  {
    if (formattedPayload == null) 
      return;
    var fontStyle = isBold ? FontStyle.BOLD : FontStyle.REGULAR;
    var payloadRichString = new RichStringModel(formattedPayload, payloadForeground.ToDualColor(),
      effectStyle: globalEffectStyle, fontStyle: fontStyle);
    richText.Parts.Add(payloadRichString);
  }

  /// <summary>
  /// Text for trace logging; a null node prints as "null".
  /// </summary>
  private static string PrintNode(MethodsListItemModel node)
  {
    var text = node != null ? $"{node.NamePair}, " + $"fuid: {node.Fuid}" : "null";
    return text ?? "";
  }
}
