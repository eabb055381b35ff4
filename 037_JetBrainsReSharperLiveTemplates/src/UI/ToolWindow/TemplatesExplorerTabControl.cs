/*
 * Builds a templates-explorer panel: a template filter panel above a template preview editor in a
 * vertical split, with an action bar on top. The constructor puts the controls together and
 * registers data rules that expose the filter panel, current filter, selected template and the
 * control itself. It also keeps the preview following the selection. When the control is first
 * created, OnCreateControl injects a layer combo box into the action bar. The chosen layer,
 * combined with ShowPredefined, yields a settings store that flows into the filter panel's
 * BoundSettingsStore. Subscriptions and flows are bound to the lifetime passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Automation;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using JetBrains.Annotations;
using JetBrains.Application.DataContext;
using JetBrains.Application.Settings;
using JetBrains.Application.Settings.UserInterface;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionsRevised.Loader;
using JetBrains.Application.UI.ActionSystem.ActionBar;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.Application.UI.WindowManagement;
using JetBrains.DataFlow;
using JetBrains.Psi.Features.UI.DevExpressTreeView;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.SrcView.Actions.Views;
using JetBrains.Util;
using JetBrains.Util.Collections;
using JetBrains.Util.Logging;
using SelectionChangedEventHandler = System.Windows.Controls.SelectionChangedEventHandler;

namespace JetBrains.ReSharper.LiveTemplates.UI.ToolWindow
{
  public class TemplatesExplorerTabControl : SafePanel, IDataRuleProvider
  {
    /// <summary>
    /// Keys under which actions find the filter panel and this control in a data context; the rules
    /// built in the constructor answer them.
    /// </summary>
    public static readonly DataConstant<TemplatesFilterPanel> TemplatesFilterPanelDataConstant =
      new DataConstant<TemplatesFilterPanel>("TemplatesFilterPanel");
    public static readonly DataConstant<TemplatesExplorerTabControl>
      TemplatesExplorerTabControlDataConstant = new DataConstant<TemplatesExplorerTabControl>("TemplatesExplorerTabControl");

    private readonly Lifetime myLifetime;
    private readonly IActionBar myActionBar;
    private readonly TemplatesFilterPanel myTemplatesPanel;
    private readonly IEnumerable<IDataRule> myDataRules;
    private readonly TemplateTextEditor myTemplatePreviewControl;
    private readonly SplittedContainer mySplitContainer;
    private readonly UserFriendlySettingsLayers myOptionsContextsForEditing;
    private readonly IUIApplication myUiapp;

    /// <summary>
    /// When false and a non-default layer is selected, the store handed to the filter panel keeps
    /// only mount points without the ADDABLE flag.
    /// </summary>
    public readonly IProperty<bool> ShowPredefined;

    // The currently selected layer in the combo box.
    private readonly IProperty<UserFriendlySettingsLayer> mySelectedFriendlyLayer;

    // The store (with a possibility to add to it) corresponding to the selectedFriendly layer.
    private readonly IProperty<IContextBoundSettingsStore> mySelectedContextBoundStore;
    /// <summary>
    /// True exactly when a layer is selected and it is the default one; it is driven by a flow set
    /// up in CustomizeActionBar, so it stays false until then.
    /// </summary>
    public readonly Property<bool> SmartIsSelected;

    public TemplatesExplorerTabControl(Lifetime lifetime, WindowFrame windowFrame, TemplateApplicability applicability, UserFriendlySettingsLayers optionsContextsForEditing, [NotNull] IProperty<bool> controlIsVisible, IUIApplication uiapp) : base(uiapp)
    {
      myLifetime = lifetime;
      myOptionsContextsForEditing = optionsContextsForEditing;
      myUiapp = uiapp;
      ShowPredefined = new Property<bool>(myLifetime, "TemplatesExplorerTabControl.ShowPredefined", false);
      mySelectedFriendlyLayer = new Property<UserFriendlySettingsLayer>(myLifetime, "TemplatesExplorerTabControl.SelectedFriendlyLayer", null);
      mySelectedContextBoundStore = new Property<IContextBoundSettingsStore>(myLifetime, "TemplatesExplorerTabControl.SelectedContextBoundStore", null);

      SetStyle(ControlStyles.Selectable, false);
      // Each applicability turns on at most one extra feature: File uses the quicklist, Live shows
      // checkboxes, Surround shows mnemonics. The panel starts on the default layer's store.
      myTemplatesPanel = new TemplatesFilterPanel(lifetime, new TemplatesExplorerParams
        {
          InitialStore = myOptionsContextsForEditing.DefaultLayer.SettingsStoreContext,
          Applicability = applicability,
          UseQuicklist = applicability == TemplateApplicability.File,
          ShowCheckboxes = applicability == TemplateApplicability.Live,
          ShowMnemonics = applicability == TemplateApplicability.Surround
        }, controlIsVisible);
      var dropShadowCollectionControl = new EitherControl(myTemplatesPanel);
      myTemplatePreviewControl = new TemplateTextEditor(windowFrame, uiapp) { Height = 200, Dock = DockStyle.Fill };
      myTemplatePreviewControl.ApplyColorTheme(uiapp.Theming.GetCurrentColorTheme());
      // Reapplies the theme on every change; the subscription ends with the lifetime.
      uiapp.Theming.ColorThemeChanged.Advise(myLifetime, () => myTemplatePreviewControl.ApplyColorTheme(uiapp.Theming.GetCurrentColorTheme()));

      // The split stacks the panels vertically and fixes Panel2, so the preview keeps its height
      // while the filter panel takes up resizing.
      mySplitContainer = new SplittedContainer(uiapp.Theming)
        {
          BorderStyle = BorderStyles.NoBorder, 
          Horizontal = false, 
          FixedPanel = SplitFixedPanel.Panel2, 
          Dock = DockStyle.Fill
        };

      mySplitContainer.Panel1.MinSize = 20;
      mySplitContainer.Panel1.ShowCaption = false;
      mySplitContainer.Panel1.BorderStyle = BorderStyles.NoBorder;
      mySplitContainer.Panel2.MinSize = 20;
      mySplitContainer.Panel2.ShowCaption = false;
      mySplitContainer.Panel2.BorderStyle = BorderStyles.NoBorder;
      mySplitContainer.Margin = mySplitContainer.Panel1.Margin = mySplitContainer.Panel2.Margin = new Padding(0);
      mySplitContainer.Padding = mySplitContainer.Panel1.Padding = mySplitContainer.Panel2.Padding = new Padding(0);

      mySplitContainer.Panel1.Controls.Add(dropShadowCollectionControl);
      mySplitContainer.Panel2.Controls.Add(myTemplatePreviewControl);
      Controls.Add(mySplitContainer);

      var barman = Shell.Instance.GetComponent<IActionBarManager>();
      // The action bar's data rules are looked up in this control only once its handle is created;
      // before that the callback returns an empty array.
      myActionBar = barman
        .CreateActionBar(myLifetime, (IActionGroupDef) barman.ActionManager.Defs.GetActionDefById("TemplatesExplorerToolWindow.Toolbar"), true, () =>
        {
          if (Created)
            return barman.ActionManager.DataContexts.FindDataRules
              .FindDataRulesInControl(ProvideActionBarOwner());
          return EmptyArray<IDataRule>.Instance;
        });
      myActionBar.Control.Control.Dock = DockStyle.Top;
      Controls.Add(myActionBar.Control);

      // Each rule's lambda reads the panel at query time, so actions always see the current filter
      // and selection; ToList builds the list once for GetDataRules.
      myDataRules = DataRules
        .AddRule("TemplatesFilterPanel", TemplatesFilterPanelDataConstant, (ctx) => myTemplatesPanel)
        .AddRule("CurrentFilter", TemplatesFilterPanel.CurrentFilterDataConstant,
          (ctx) => myTemplatesPanel.GetCurrentFilter())
        .AddRule("SelectedTemplate", TemplatesFilterPanel.SelectedTemplateDataConstant,
          (ctx) => myTemplatesPanel.GetSelectedTemplate())
        .AddRule("TemplatesExplorerTabControl", TemplatesExplorerTabControlDataConstant,
          (ctx) => this)
        .ToList();

      myTemplatesPanel.SelectedTemplateChanged.Advise(myLifetime, (b) =>
        {
          // The preview is assigned under a read lock, run now or queued and tied to the lifetime.
          // It rereads the panel's selection rather than using the event argument.
          myUiapp.ShellLocks.ExecuteOrQueueReadLock(myLifetime, "Update template preview", () => { myTemplatePreviewControl.Template = myTemplatesPanel.GetSelectedTemplate(); });
        });

      SmartIsSelected = new Property<bool>(myLifetime, "TemplatesExplorerTabControl.SmartIsSelected", false);
    }


    /// <summary>
    /// The layer combo is injected here, not in the constructor. A failure is logged so the control
    /// is still created, just without the combo.
    /// </summary>
    protected override void OnCreateControl()
    {
      base.OnCreateControl();

      try
      {
        CustomizeActionBar(myActionBar);
      }
      catch (Exception e)
      {
        Logger.LogException(e);
      }
    }

    /// <summary>
    /// Widens the drop-down to the longest item text, adding the scroll bar width when items exceed
    /// MaxDropDownItems; it never narrows. Example: width 100, longest item 140, 10 items with a
    /// maximum of 8 and a 17-pixel scroll bar gives 157.
    /// </summary>
    private void AdjustComboBoxWidth(Object sender, EventArgs e)
    {
      ComboBox comboBox = (ComboBox)sender;
      Graphics g = comboBox.CreateGraphics();
      Font font = comboBox.Font;

      int vertScrollBarWidth
        = (comboBox.Items.Count > comboBox.MaxDropDownItems)
        ? SystemInformation.VerticalScrollBarWidth : 0;
      // Adjust width to fit longest string
      int width = comboBox.DropDownWidth;
      int newWidth;
      // Each item is cast to ContextListItem, so any other item type throws InvalidCastException.
      foreach (ContextListItem s in ((ComboBox)sender).Items)
      {
        String T = s.ToString();
        newWidth = (int)g.MeasureString(T, font).Width
          + vertScrollBarWidth;
        if (width < newWidth)
        {
          width = newWidth;
        }
      }
      comboBox.DropDownWidth = width;
      // The Graphics from CreateGraphics is released here.
      g.Dispose();
    }

    /// <summary>
    /// Wires editable layers, sorted by priority, into the combo through a bridge. It maps combo
    /// selection back to mySelectedFriendlyLayer, derives the bound store from it, and selects the
    /// default layer at the end.
    /// </summary>
    private void CustomizeActionBar(IActionBar bar)
    {
      // Adds a combo box and label to the action bar allowing us to select a layer.
      var optionsContexts = new ListEvents<ContextListItem>(myLifetime, "OptionContextsUIItems");
      ActionComboBox providerCombo = ActionBarInjectEx.InjectComboBox(bar, 0);
      providerCombo.SetValue(AutomationProperties.AutomationIdProperty, "LayerComboBox");

      // Clicking the label opens the combo's drop-down.
      ActionBarInjectEx.InjectLabel(bar, 0, "Layer: ", myLifetime, () => { providerCombo.IsDropDownOpen = true; });

      var userLayers = new ListEvents<UserFriendlySettingsLayer>(myLifetime, "UserFriendlySettingsLayers.Sorted");
      // Keeps userLayers sorted by ascending Priority as the editable layers change.
      myOptionsContextsForEditing.UserEditableLayers.FlowIntoSorted(myLifetime, userLayers,
        Comparer.Create<UserFriendlySettingsLayer>((layer, settingsLayer) => layer.Priority.CompareTo(settingsLayer.Priority)));
      // The bridge wraps each layer in a ContextListItem; both of its maps are used below to go
      // between combo items and layers.
      ListBridge<UserFriendlySettingsLayer, ContextListItem> bridgeOptionsContexts =
        userLayers.BridgeInto(myLifetime, optionsContexts, (ocm) => new ContextListItem(ocm));
      mySelectedFriendlyLayer.FlowInto(myLifetime, SmartIsSelected, (layer) => layer != null && layer.IsDefault);
  
      // Mirrors additions and removals into the combo at the same index. Before a selected item is
      // removed, the selection moves to the default layer's item, so it never points at a removed
      // entry.
      optionsContexts.AddRemove.Advise(myLifetime,
        (args) =>
        {
          if (args.IsAdding)
          {
            providerCombo.Items.Insert(args.Index, args.Value);
          }
          if (args.IsRemoving)
          {
            if (providerCombo.SelectedIndex == args.Index)
            {
              providerCombo.SelectedItem = bridgeOptionsContexts.MapSourceToTarget[myOptionsContextsForEditing.DefaultLayer];
            }
            providerCombo.Items.RemoveAt(args.Index);
          }
        }
        );

      // Recomputes the store whenever the layer or ShowPredefined changes. A null layer gives
      // null. Example: a non-default layer, ShowPredefined false, mount points [A addable, B]
      // binds to [B] with NeverAddUseMount. If every point is addable, the list is empty and the
      // live store stays.
      PropertyBinding.Create2(myLifetime, mySelectedFriendlyLayer, ShowPredefined, mySelectedContextBoundStore,
        (selectedFriendly, showPredefined) =>
      {
        if (selectedFriendly == null)
        {
          return null;
        }
        var live = selectedFriendly.SettingsStoreContext;
        IContextBoundSettingsStore newStore = live;
        if (!selectedFriendly.IsDefault && !showPredefined)
        {
          List<ISettingsStorageMountPoint> points =
            live.InvolvedMountPoints.Where(
              (point) => (point.Flags & SettingsStorageMountPointFlags.ADDABLE) == 0).ToList();
          if (points.Count > 0)
          {
            newStore = live.SettingsStore.BindToMountPoints(points,
              null, BindToContextFlags.NeverAddUseMount);
          }
        }
        return newStore;
      });

      {
        // Translates the combo's selected item back to its layer through the reverse map.
        SelectionChangedEventHandler onSelectedIndexChanged = (sender, args) =>
        {
          mySelectedFriendlyLayer.Value = bridgeOptionsContexts.MapTargetToSource[(ContextListItem) providerCombo.SelectedItem];
        };
        // Subscribes now and unsubscribes when the lifetime ends.
        myLifetime.AddBracket(
          () => providerCombo.SelectionChanged += onSelectedIndexChanged,
          () => providerCombo.SelectionChanged -= onSelectedIndexChanged
          );
      }

      // This is set after the handler is attached, so the initial default selection reaches
      // mySelectedFriendlyLayer, SmartIsSelected and the derived store.
      providerCombo.SelectedItem = bridgeOptionsContexts.MapSourceToTarget[myOptionsContextsForEditing.DefaultLayer];

      // The store on which the buttons should work is mySelectedContextBoundStore.
      mySelectedContextBoundStore.FlowInto(myLifetime, myTemplatesPanel.BoundSettingsStore);
    }

    private Control ProvideActionBarOwner()
    {
      return this;
    }

    /// <summary>
    /// Returns the rule list built once in the constructor.
    /// </summary>
    public IEnumerable<IDataRule> GetDataRules()
    {
      return myDataRules;
    }


    /// <summary>
    /// Combo entry for a layer. Its display name is read once at construction, with
    /// "&lt;noname&gt;" when null, so later renames are not shown.
    /// </summary>
    private class ContextListItem
    {
      private readonly string myDisplayName;

      public ContextListItem(UserFriendlySettingsLayer ufsl)
      {
        myDisplayName = ufsl.DisplayName.Value ?? "<noname>";
      }

      public override string ToString()
      {
        return myDisplayName;
      }
    }

  }
}
