// Stand-in for the IDE's code completion (JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup.LookupBase): the
// base of a lookup: its text control, solution and options, the prefix tracker, the items by location, and the work
// shared by lookups: matching the items against the typed prefix through the active filters, and making the completor
// of the selected item.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.CodeCompletion;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Filters;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Match;
using JetBrains.ReSharper.Feature.Services.Lookup;
using JetBrains.Text;
using JetBrains.TextControl;
using JetBrains.Util;

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup
{
  public abstract class LookupBase : ILookup
  {
    protected readonly ITextControl myTextControl;
    protected readonly ISolution mySolution;
    protected ContextTracker myPrefixTracker;
    protected FilteredLookupItems myCurrentItems;
    protected Dictionary<ItemsLocation, IList<ILookupItem>> myItemsByLocation;
    protected bool myInterruptCurrentItemsEvaluation;

    protected LookupBase(ITextControl textControl, ISolution solution, LookupWindowOptions options, ISpecificCompletionSorter sorter)
    {
      myTextControl = textControl;
      mySolution = solution;
      Options = options;
    }

    public ITextControl TextControl => myTextControl;
    public ISolution Solution => mySolution;
    public LookupWindowOptions Options { get; set; }

    /// <summary>The prefix typed so far, empty when the lookup no longer tracks one.</summary>
    public string Prefix => myPrefixTracker?.GetItemAcceptanceContext()?.Prefix ?? "";

    public bool InterruptCurrentItemsEvaluation => myInterruptCurrentItemsEvaluation;

    public abstract event EventHandler Closed;
    public abstract event ItemsHandler BeforeShownItemsUpdated;
    public abstract event EventHandler CurrentItemChanged;
    public abstract event FiltersChangedHandler ActiveFiltersChanged;
    public abstract event EventHandler<EventArgs<char>> Typing;

    public abstract bool IsClosed { get; }
    public abstract ILookupWindow Window { get; }
    public abstract List<ICompletionListFilter> ActiveFilters { get; set; }
    public abstract TextRange TextRange { get; }

    protected abstract void SetSelection(LookupSelection value, bool isPreservingSelection);
    public abstract LookupSelection GetSelection();
    public abstract void ShowLookup(Action continuation = null);
    public abstract void NotifyTyping(char c);
    public abstract void Close();
    public abstract void Dispose();
    public abstract bool Complete(Suffix suffix, LookupItemInsertType lookupItemInsertType);
    public abstract void HandleKeyDown(KeyEventArgs args);
    public abstract void WaitForCurrentItems();
    public abstract T GetData<T>(Key<T> key);
    public abstract IEnumerable<KeyValuePair<object, object>> EnumerateData();
    public abstract void PutData<T>(Key<T> key, T val);

    public void RemoveKey<T>(Key<T> key) => PutData(key, default(T));

    /// <summary>The stored items that the active filters let through (a shown filter: its items; a hidden one: the
    /// others) and that match the prefix, before-everything items first.</summary>
    protected FilteredLookupItems EvaluateCurrentItems(string prefix, IdentifierMatchingStyle style, List<ICompletionListFilter> filters)
    {
      var matcher = new PrefixMatcher(prefix, style);
      var all = (myItemsByLocation ?? new Dictionary<ItemsLocation, IList<ILookupItem>>())
        .OrderBy(pair => pair.Key).SelectMany(pair => pair.Value).ToList();
      var matched = new List<Pair<ILookupItem, MatchingResult>>();
      foreach (var item in all)
      {
        InterruptableActivityCookie.CheckAndThrow();
        if (filters != null && filters.Count > 0 &&
            !filters.Any(f => f.State == CompletionListFilterState.shown && f.Accepts(item) ||
                              f.State == CompletionListFilterState.hidden && !f.Accepts(item)))
          continue;
        var result = Match(item, matcher, style, myTextControl);
        if (result != null)
          matched.Add(Pair.Of(item, result));
      }
      return new FilteredLookupItems(prefix, matched, all);
    }

    /// <summary>The completor of the selected item, or null when nothing is selected or the prefix is no longer
    /// tracked.</summary>
    protected LookupItemCompletor CreateCompletor(Suffix suffix, LookupItemInsertType insertType)
    {
      var item = GetSelection().Item;
      var context = myPrefixTracker?.GetItemAcceptanceContext();
      if (item == null || !context.HasValue) return null;
      return new LookupItemCompletor(this, item, context.Value, suffix, insertType);
    }

    public static MatchingResult Match(ILookupItem item, PrefixMatcher matcher, IdentifierMatchingStyle style, ITextControl textControl) =>
      item.Match(matcher, textControl);
  }
}
