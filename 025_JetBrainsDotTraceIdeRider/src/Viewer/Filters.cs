using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Common.Util.Units;
using JetBrains.DotTrace.DataStructures.Filters;
using JetBrains.DotTrace.DataStructures.Other;
using JetBrains.DotTrace.DataStructures.Other.Payloads;
using JetBrains.DotTrace.DataStructures.Snapshot;
using JetBrains.DotTrace.Features.Filtration;
using JetBrains.DotTrace.Features.Metadata;
using JetBrains.Lifetimes;

namespace JetBrains.DotTrace.Features.Filtration
{
  /// <summary>A group of filters of the panel.</summary>
  public sealed class ExpanderKey
  {
    public ExpanderKey(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public override string ToString() => Name;
  }

  public static class ExpanderKeys
  {
    public static readonly ExpanderKey CallTree = new ExpanderKey("Call Tree");
    public static readonly ExpanderKey Threads = new ExpanderKey("Threads");
  }

  public static class ExpanderKeyCustomization
  {
    /// <summary>The header a group's filter shows.</summary>
    public static string Header(ExpanderKey key) => key.Name;
  }

  public static class EnumFilterModelBuilder
  {
    /// <summary>A thread's name as a filter shows it: "Thread" for a thread without one.</summary>
    public static string ThreadShortName(string text, ThreadPresentation presentation, bool isStub) =>
      string.IsNullOrEmpty(text) ? "Thread" : text;
  }

  /// <summary>The name of a filter, its payload as text (null when none) and its tooltip.</summary>
  public sealed class FilterNameModel
  {
    public FilterNameModel(string name, IDataProvider<string> formattedPayload, string tooltip)
    {
      Name = name;
      FormattedPayload = formattedPayload;
      Tooltip = tooltip;
    }

    public string Name { get; }
    public IDataProvider<string> FormattedPayload { get; }
    public string Tooltip { get; }
  }

  /// <summary>A filter that is on or off.</summary>
  public sealed class FilterItem
  {
    private readonly IDataController<bool> myIsSelected = DataProviders.Create(false);
    private readonly Action<FilterItem> mySelect;

    /// <param name="select">What selecting does; without it, selecting toggles the filter.</param>
    public FilterItem(FilterNameModel nameModel, Action<FilterItem> select = null)
    {
      NameModel = nameModel;
      mySelect = select ?? (item => item.myIsSelected.Value = !item.myIsSelected.Value);
    }

    public FilterNameModel NameModel { get; }
    public IDataProvider<bool> IsSelected => myIsSelected;

    public void Select() => mySelect(this);

    internal void SetSelected(bool value) => myIsSelected.Value = value;
  }

  /// <summary>The events a snapshot can be analysed by; one is selected at a time.</summary>
  public sealed class AnalysisSubjectsModel
  {
    public AnalysisSubjectsModel(IReadOnlyList<FilterItem> items, string tooltip)
    {
      Items = items;
      Tooltip = tooltip;
    }

    public IReadOnlyList<FilterItem> Items { get; }
    public bool IsEmpty => Items.Count == 0;
    public string Tooltip { get; }
    public IDataController<string> HeaderProvider { get; } = DataProviders.Create<string>(null);
    public IDataController<bool> IsDefaultAnalysisSubject { get; } = DataProviders.Create(true);
  }

  /// <summary>A filter shown as a button: whether it is applied, what it shows, and clearing it.</summary>
  public sealed class ButtonWithIconModel
  {
    private readonly Action myClear;

    public ButtonWithIconModel(Action clear)
    {
      myClear = clear;
    }

    public IDataController<bool> IsApplied { get; } = DataProviders.Create(false);
    public IDataController<object> Content { get; } = DataProviders.Create<object>(null);
    public IDataController<object> Tooltip { get; } = DataProviders.Create<object>("");

    public void Clear() => myClear();
  }

  public sealed class FilterHeader
  {
    public FilterHeader(string text, string pluralText, string tooltip)
    {
      Text = text;
      PluralText = pluralText;
      Tooltip = tooltip;
    }

    public string Text { get; }
    public string PluralText { get; }
    public string Tooltip { get; }
  }

  /// <summary>The keys a filter has selected.</summary>
  public sealed class SelectedKeysModel<TKey>
  {
    private readonly IDataController<ICollection<TKey>> myProvider = DataProviders.Create<ICollection<TKey>>(new List<TKey>());

    public IDataProvider<ICollection<TKey>> Provider => myProvider;
    public int Count => myProvider.Value.Count;

    public void Set(IEnumerable<TKey> keys) => myProvider.Value = new List<TKey>(keys);

    public void Clear() => Set(new TKey[0]);
  }

  /// <summary>A key of a filter as its menu shows it: name, payload, share, whether it is selected.</summary>
  public sealed class NameWithPayloadAndPercentsModel
  {
    public NameWithPayloadAndPercentsModel(IDataProvider<FilterPresentationModel> name, IDataProvider<string> formattedPayload,
      IDataProvider<Percents?> percent)
    {
      Name = name;
      FormattedPayload = formattedPayload;
      Percent = percent;
    }

    public IDataProvider<FilterPresentationModel> Name { get; }
    public IDataProvider<string> FormattedPayload { get; }
    public IDataProvider<Percents?> Percent { get; }
  }

  public sealed class EnumKeyModel<TKey>
  {
    private readonly Action mySelectOne;

    public EnumKeyModel(NameWithPayloadAndPercentsModel presentationModel, bool isSelected, Action selectOne)
    {
      PresentationModel = presentationModel;
      IsSelected = isSelected;
      mySelectOne = selectOne;
    }

    public NameWithPayloadAndPercentsModel PresentationModel { get; }
    public bool IsSelected { get; }

    /// <summary>Makes this key the filter's only selected one.</summary>
    public void SelectOne() => mySelectOne();
  }

  /// <summary>A filter by the values of a key (threads, subsystems): the keys in order, the selected ones, and how they show.</summary>
  public sealed class EnumFilterPanelModel<TKey>
  {
    public EnumFilterPanelModel(FilterHeader header, IDataProvider<IList<TKey>> orderedKeys, Func<TKey, FilterPresentationModel> present)
    {
      Header = header;
      OrderedKeys = orderedKeys;
      FilteredValuePresenter = key => present(key).AsDataProvider();
      ItemModelGenerator = key => new EnumKeyModel<TKey>(
        new NameWithPayloadAndPercentsModel(present(key).AsDataProvider(), DataProviders.Null<string>(), DataProviders.Null<Percents?>()),
        SelectedKeys.Provider.Value.Contains(key), () => SelectedKeys.Set(new[] {key}));
    }

    public FilterHeader Header { get; }
    public SelectedKeysModel<TKey> SelectedKeys { get; } = new SelectedKeysModel<TKey>();
    public IDataProvider<IList<TKey>> OrderedKeys { get; }
    public Func<TKey, IDataProvider<FilterPresentationModel>> FilteredValuePresenter { get; }
    public Func<TKey, EnumKeyModel<TKey>> ItemModelGenerator { get; }
  }
}

namespace JetBrains.DotTrace.Features.Filtration.InstantiatedFilters
{
  /// <summary>A filter by key values, as the panel builds it.</summary>
  public interface IInstantiatedEnumFilter
  {
    object Build(JetBrains.DotTrace.Features.SnapshotComponents.Local.Common.Filters.FiltersPanelBuilder builder);
  }

  public sealed class InstantiatedEnumFilter<TKey> : IInstantiatedEnumFilter
  {
    public InstantiatedEnumFilter(ExpanderKey key, EnumFilterPanelModel<TKey> model)
    {
      Key = key;
      Model = model;
    }

    public ExpanderKey Key { get; }
    public EnumFilterPanelModel<TKey> Model { get; }

    public object Build(JetBrains.DotTrace.Features.SnapshotComponents.Local.Common.Filters.FiltersPanelBuilder builder) => builder.BuildEnumFilter(Key, Model);
  }

  /// <summary>The filters a snapshot offers.</summary>
  public sealed class InstantiatedFilters
  {
    public InstantiatedFilters(bool isPerformanceSnapshot, ButtonWithIconModel callTreeFilter, IReadOnlyList<FilterItem> toggleFilters,
      IReadOnlyList<IInstantiatedEnumFilter> enumFilters, IReadOnlyList<EnumFilterPanelModel<bool>> yesNoFilters)
    {
      IsPerformanceSnapshot = isPerformanceSnapshot;
      CallTreeFilter = callTreeFilter;
      ToggleFilters = toggleFilters;
      EnumFilters = enumFilters;
      YesNoFilters = yesNoFilters;
    }

    public bool IsPerformanceSnapshot { get; }
    public ButtonWithIconModel CallTreeFilter { get; }
    public IReadOnlyList<FilterItem> ToggleFilters { get; }
    public IReadOnlyList<IInstantiatedEnumFilter> EnumFilters { get; }
    public IReadOnlyList<EnumFilterPanelModel<bool>> YesNoFilters { get; }
  }
}

namespace JetBrains.DotTrace.Features.Metadata
{
  /// <summary>Prints a snapshot's functions by their metadata.</summary>
  public interface IMethodPrinter
  {
  }

  /// <summary>The metadata of all of a snapshot's modules.</summary>
  public interface IMetadataReaderMerged
  {
  }

  /// <summary>Access to a datum that needs to be opened first.</summary>
  public interface IAccessor<out T>
  {
    T Value { get; }
  }
}

namespace JetBrains.DotTrace.Features.SnapshotSelector.Selectors.DalAdapters
{
  public interface IAnalysisSubjectContainer
  {
    AnalysisSubjectsModel AnalysisSubjectGroup { get; }
  }
}

namespace JetBrains.DotTrace.Features.SnapshotComponents.Local.Common.Filters
{
  using JetBrains.DotTrace.Features.Filtration.InstantiatedFilters;

  /// <summary>The clearing of all filters: the action that does it and how many filters are applied.</summary>
  public sealed class ClearFiltersModelBuilder
  {
    public ClearFiltersModelBuilder(IDataProvider<Action> clearAllActionProvider, IDataProvider<int> numberOfAppliedFilters)
    {
      ClearAllActionProvider = clearAllActionProvider;
      NumberOfAppliedFilters = numberOfAppliedFilters;
    }

    public IDataProvider<Action> ClearAllActionProvider { get; }
    public IDataProvider<int> NumberOfAppliedFilters { get; }
  }

  /// <summary>
  /// Builds the filters panel of a snapshot from its filters; a view derives it and builds each filter's view model.
  /// The panel's items are, in order: the analysis subjects, the call-tree filter, the toggle filters, the key filters
  /// and the yes/no filters, a separator between groups that have items.
  /// </summary>
  public abstract class FiltersPanelBuilder
  {
    private readonly AnalysisSubjectsModel myAnalysisSubjects;
    private readonly InstantiatedFilters myFilters;

    protected FiltersPanelBuilder(Lifetime lifetime, IMethodPrinter methodPrinter, ICacheProviderContainer<IAccessor<IMetadataReaderMerged>> metadataReaderAccessor,
      RawPayloadPresenter payloadPresenter, AnalysisSubjectsModel analysisSubjects, bool isPerformanceSnapshot,
      IDataContainer<FilterPresentationMode> threadFilterMode, object filtersCustomization, InstantiatedFilters filters)
    {
      Lifetime = lifetime;
      myAnalysisSubjects = analysisSubjects;
      myFilters = filters;
    }

    protected Lifetime Lifetime { get; }

    public object Build()
    {
      var groups = new List<List<object>>
      {
        new List<object> {BuildAnalysisSubjectsViewModel(myAnalysisSubjects)},
        new List<object> {myFilters.CallTreeFilter == null ? null : BuildCallTreeFilterViewModel(myFilters.CallTreeFilter)},
        new List<object>(),
        new List<object>(),
      };
      foreach (var toggle in myFilters.ToggleFilters)
        groups[2].Add(BuildToggleFilterViewModel(toggle));
      foreach (var filter in myFilters.EnumFilters)
        groups[3].Add(filter.Build(this));
      foreach (var yesNo in myFilters.YesNoFilters)
        groups[3].Add(BuildYesNoFilterViewModel(yesNo));

      var items = new ObservableCollection<object>();
      foreach (var group in groups)
      {
        group.RemoveAll(item => item == null);
        if (group.Count == 0) continue;
        if (items.Count > 0)
          items.Add(BuildSeparator());
        foreach (var item in group)
          items.Add(item);
      }
      return BuildPanelViewModel(items);
    }

    internal object BuildEnumFilter<TKey>(ExpanderKey key, EnumFilterPanelModel<TKey> model) => BuildEnumFilterViewModel(key, model);

    protected abstract object BuildAnalysisSubjectsViewModel(AnalysisSubjectsModel analysisSubjectsModel);
    protected abstract object BuildPanelViewModel(ObservableCollection<object> panelItemViewModels);
    protected abstract object BuildToggleFilterViewModel(FilterItem model);

    /// <summary>How many of a key filter's values show before the rest are cut off.</summary>
    protected abstract int EnumFilterTopElementsCount(ExpanderKey filterExpanderKey);

    protected abstract object BuildEnumFilterViewModel<TKey>(ExpanderKey expanderKey, EnumFilterPanelModel<TKey> model);
    protected abstract object BuildCallTreeFilterViewModel(ButtonWithIconModel model);
    protected abstract object BuildSeparator();
    protected abstract object BuildYesNoFilterViewModel(EnumFilterPanelModel<bool> model);
  }
}
