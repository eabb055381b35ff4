/*
 * Backs an options page that lists language injection providers, grouped by injected language,
 * each with an enable checkbox. The constructor merges the enabled flags stored under indexed
 * settings keys with every provider the solution knows. It also subscribes to each item's property
 * changes, so that a checkbox change or a Space key press rewrites the whole list to settings
 * through Save. Search builds keywords from group names, summaries and descriptions. LocalSearch
 * and HighLightKeyword both set SearchFilter, which GetFilter turns into the tree grid's filter.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using JetBrains.Annotations;
using JetBrains.Application.Settings;
using JetBrains.Application.UI.Controls.TreeGrid.Revised;
using JetBrains.Application.UI.Options;
using JetBrains.Application.UI.Options.OptionsDialog;
using JetBrains.Application.UI.Options.OptionsDialog.Search;
using JetBrains.DataFlow;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.OptionPages.LanguageInjections;
using JetBrains.ReSharper.Psi.Impl.Shared.InjectedPsi;
using JetBrains.UI.TreeGrid.Revised;

namespace JetBrains.Psi.Features.UIInteractive.Core.OptionPages.LanguageInjections
{
  public partial class LanguageInjectionsOptionsView : UserControl, INotifyPropertyChanged, ISearchablePage, IFilterable, ITreeGridViewFilterPage
  {
    /// <summary>
    /// Kept after construction because Save enumerates and rewrites the indexed keys through the
    /// same context and optimization.
    /// </summary>
    private readonly OptionsSettingsSmartContext mySettings;
    private readonly ISettingsOptimization mySettingsOptimization;
    private InjectionInfoViewModel mySelected;
    private string myLocalSearch;

    public IChildrenProvider ChildrenProvider { get; private set; }

    public LanguageInjectionsOptionsView(OptionsSettingsSmartContext settings, ISettingsOptimization settingsOptimization, ISolution solution, Lifetime lifetime)
    {
      mySettings = settings;
      mySettingsOptimization = settingsOptimization;
      var viewer = solution.GetComponent<InjectionNodeProvidersViewer>();

      // Only the Guid and Enabled values of each stored entry are kept; the stored index is
      // dropped because Save renumbers every entry from zero.
      var itemsInSettings = settings.EnumIndexedKeys<int, LanguageInjectionsSettingsKey>(null, settingsOptimization)
        .Select(
          i =>
            new InjectionInfo(i.Second.Guid, i.Second.Enabled))
        .ToList();
      var items = viewer.AllProviders
        .Select(
          p =>
            {
              // A provider with no stored entry defaults to enabled, and where stored entries
              // repeat a Guid the first one enumerated wins.
              var itemInfo = itemsInSettings.FirstOrDefault(i => i.Guid == p.Guid) ?? new InjectionInfo(p.Guid, true);
              var model = new InjectionInfoViewModel(itemInfo, p.Summary, p.Description, p.ProvidedLanguageID);
              // Each view model reports its own changes here, so toggling any checkbox leads to a
              // full Save.
              model.PropertyChanged += OnSourcePropertyChanged;
              return model;
            })
        .GroupBy(i => i.ProvidedLanguageID, i => i)
        .Select(i => new InjectionInfoGroupViewModel(InjectedLanguageIDs.GetPresentableName(i.Key), i.ToList()));

      Items = new List<InjectionInfoGroupViewModel>(items);
      SearchFilter = new Property<OptionsFilterResult>(lifetime, "LanguageInjectionsOptionsView_SearchFilter");
      // The OneTime binding reads each group's Items once, when the tree grid first asks for
      // children.
      ChildrenProvider = new BindingChildrenProvider(Items)
                    {
                      ChildrenBinding = new Binding("Items") { Mode = BindingMode.OneTime }
                    };
      // Runs after Items, SearchFilter and ChildrenProvider are assigned, because only Selected
      // raises PropertyChanged and XAML bindings to the others would not see later assignments.
      InitializeComponent();
    }

    public List<InjectionInfoGroupViewModel> Items { get; private set; }
    public InjectionInfoViewModel Selected
    {
      get { return mySelected; }
      set
      {
        mySelected = value;
        OnPropertyChanged("Selected");
      }
    }

    private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      // Only checkbox changes are persisted; other property changes, such as selection, are
      // ignored.
      if (args.PropertyName != "IsChecked")
        return;

      var source = sender as InjectionInfoViewModel;
      if (source == null)
        return;

      Save();
    }

    private void Save()
    {
      // The schema key is used both as the indexed key and as the dictionary key that names the
      // index value.
      var key = (SettingsIndexedKey) mySettings.Schema.GetKey<LanguageInjectionsSettingsKey>();

      // Entries are written in flattened group order, so the stored index follows the display
      // order, not the order the settings held before.
      var at = 0;
      foreach (var info in Items.SelectMany(it => it.Items))
      {
        // Each entry gets its own index, for example the third item across all groups is written
        // under index 2.
        var keys = new Dictionary<SettingsKey, object> {{key, at}};
        mySettings.CreateIndexedKey(key, keys);

        mySettings.SetValue<LanguageInjectionsSettingsKey, bool>(k => k.Enabled, info.InjectionInfo.IsEnabled, keys);
        mySettings.SetValue<LanguageInjectionsSettingsKey, string>(k => k.Guid, info.InjectionInfo.Guid, keys);

        at++;
      }

      // Removes leftovers from a longer earlier list: if settings held five entries and three were
      // just written, indices 3 and 4 are deleted.
      foreach (var pair in mySettings.EnumIndexedKeys<int, LanguageInjectionsSettingsKey>(null, mySettingsOptimization))
      {
        if (pair.First >= at)
        {
          mySettings.DeleteIndexedKey(key,
            new Dictionary<SettingsKey, object> {{key, pair.First}});
        }
      }
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs args)
    {
      if (args.Key != Key.Space)
        return;

      // Flips the flag on the InjectionInfo directly and saves; when the element's DataContext is
      // not an InjectionInfo, the key press does nothing.
      var info = ((FrameworkElement) sender).DataContext as InjectionInfo;
      if (info != null)
      {
        info.IsEnabled = !info.IsEnabled;

        Save();
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged(string propertyName)
    {
      var handler = PropertyChanged;
      if (handler != null)
        handler(this, new PropertyChangedEventArgs(propertyName));
    }

    public IProperty<OptionsFilterResult> SearchFilter { get; private set; }
    public string LocalSearch
    {
      get { return myLocalSearch; }
      set
      {
        myLocalSearch = value;
        // Each edit rebuilds the page keywords and filters them against the new text, with an
        // empty string as the third argument.
        SearchFilter.Value = OptionsFinder.FilterPage(value, GetKeywords().Keywords, string.Empty);
      }
    }

    private void OnPreviewKeyUp(object sender, KeyEventArgs args)
    {
      // Ignores keys until the list has been given its items.
      if (   InjectionsList.ItemsSource == null)
      {
        return;
      }
      if (args.Key != Key.Space)
      {
        return;
      }
      var item = InjectionsList.SelectedItem as InjectionInfoViewModel;
      if (item != null)
      {
        // On an item, Space toggles its checkbox; Handled keeps the key from reaching other
        // handlers.
        item.IsChecked = !item.IsChecked;
        args.Handled = true;
      }
      var group = InjectionsList.SelectedItem as InjectionInfoGroupViewModel;
      if (group != null)
      {
        // On a group, Space toggles whether the group is expanded.
        if (InjectionsList.IsExpanded(group, false))
          InjectionsList.Collapse(group);
        else
          InjectionsList.Expand(group, false);
        args.Handled = true;
      }
    }

    public OptionsPageKeywords GetKeywords()
    {
      // Builds a keyword tree: group names at the top, with each item's summary and its
      // description beneath.
      var keywords = Items.GetTreeKeywords(group => group.GroupName, item => item.Summary, group => group.Items, item => new[] { item.Description });
      return new OptionsPageKeywords(keywords);
    }

    public void HighLightKeyword(OptionsFilterResult text)
    {
      SearchFilter.Value = text;
    }

    public IEnumerable<string> GetTagKeywordsForPage()
    {
      return new[]
        {
          "Mark as",
          "Inject",
          "Inject language",
          "Language"
        };
    }

    public IFilterDescriptor GetFilter()
    {
      var searchFilter = SearchFilter.Value;

      // When no search has been run, a PredefinedFilter built from null is returned.
      return searchFilter != null ? new PredefinedFilter(searchFilter.FilteredTreeItems) : new PredefinedFilter(null);
    }
  }
}
