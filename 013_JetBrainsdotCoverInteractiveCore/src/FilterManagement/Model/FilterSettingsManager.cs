/*
 * Turns two multi-line settings strings into filter sets, one filter per line, with a leading '#'
 * turning a filter off instead of removing it. Both strings are read through live properties. A
 * change to either one fires FiltersChanged, so consumers can ask for the sets again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application;
using JetBrains.Application.Settings;
using JetBrains.DataFlow;
using JetBrains.dotCover.Interactive.Core.FilterManagement.Model.Interface;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.Interactive.Core.FilterManagement.Model
{
  /// <summary>
  /// Reads the filters of <see cref="CoverageFilterSettings"/>, which are application-wide (the one scope).
  /// </summary>
  [ShellComponent]
  public class FilterSettingsManager : IFilterSettingsManager
  {
    private readonly IProperty<string> myCoverageFilters;
    private readonly IProperty<string> myAttributeFilters;

    public FilterSettingsManager(Lifetime lifetime, ISettingsStore settingsStore)
    {
      var store = settingsStore.BindToContextLive(lifetime, ContextRange.ApplicationWide);
      myCoverageFilters = store.GetValueProperty(lifetime, (CoverageFilterSettings s) => s.CoverageFilters);
      myAttributeFilters = store.GetValueProperty(lifetime, (CoverageFilterSettings s) => s.AttributeFilters);
      FiltersChanged = new SimpleSignal(lifetime, "FilterSettingsManager.FiltersChanged");
      myCoverageFilters.Change.Advise(lifetime, _ => FiltersChanged.Fire());
      myAttributeFilters.Change.Advise(lifetime, _ => FiltersChanged.Fire());
    }

    public ISimpleSignal FiltersChanged { get; }

    /// <summary>
    /// One scope only; the Try methods ignore the scope they are given.
    /// </summary>
    public IEnumerable<FilterSettingsScope> GetAvailableScopes() => new[] {FilterSettingsScope.Global};

    public bool TryGetCoverageFiltersForScope(FilterSettingsScope scope, out CoverageFilterSet filterSet)
    {
      // Include or exclude is decided by a leading '+'; any other line is parsed as an exclude,
      // and parsing throws if its sign is not '-'.
      var filters = GetLines(myCoverageFilters.Value)
        .Select(line => new {Include = line.Text.StartsWith("+"), Filter = ParseCoverageFilter(line.Text, line.IsEnabled)})
        .ToList();
      // No lines at all gives null and false, not an empty set; a malformed line throws
      // FormatException out of this method.
      filterSet = filters.Count == 0
        ? null
        : new CoverageFilterSet(filters.Where(f => f.Include).Select(f => f.Filter), filters.Where(f => !f.Include).Select(f => f.Filter));
      return filterSet != null;
    }

    public bool TryGetAttributeFiltersForScope(FilterSettingsScope scope, out AttributeFilterSet filterSet)
    {
      // Every line becomes one exclude filter built from its whole text.
      var filters = GetLines(myAttributeFilters.Value).Select(line => new AttributeFilter(line.Text, line.IsEnabled)).ToList();
      filterSet = filters.Count == 0 ? null : new AttributeFilterSet(filters);
      return filterSet != null;
    }

    /// <summary>
    /// Splitting on '\n' and trimming also strips a '\r', so either line ending works; a lone '#'
    /// is skipped, and '# -X;*;*' gives ("-X;*;*", false).
    /// </summary>
    private static IEnumerable<(string Text, bool IsEnabled)> GetLines(string text) =>
      (text ?? "").Split('\n')
        .Select(line => line.Trim())
        .Where(line => line.Length > 0 && line != "#")
        .Select(line => line.StartsWith("#") ? (line.Substring(1).Trim(), false) : (line, true));

    private static CoverageFilter ParseCoverageFilter(string text, bool isEnabled)
    {
      // '#-Tests;*;*' arrives here as '-Tests;*;*' with isEnabled false and gives module Tests,
      // class *, function * and the default process *.
      var masks = text.Substring(1).Split(';').Select(mask => mask.Trim()).ToArray();
      if (text[0] != '+' && text[0] != '-' || masks.Length < 3 || masks.Length > 4)
        throw new FormatException("A coverage filter is +module;class;function[;process] or -…: " + text);
      return new CoverageFilter(masks[0], masks[1], masks[2], masks.Length == 4 ? masks[3] : "*", isEnabled);
    }
  }
}
