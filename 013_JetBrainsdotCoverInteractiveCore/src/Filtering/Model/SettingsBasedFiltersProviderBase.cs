/*
 * Builds coverage and attribute filter sets by merging the filters that each available scope of
 * the filter settings manager supplies with extra filters from overridable hooks. Scopes whose
 * lookup fails are skipped. For coverage, subclass include filters are added before the check for
 * an enabled include filter, and the default includes are added only when none is enabled.
 * Subclass excludes are added last. The hooks return empty collections unless overridden.
 */
namespace JetBrains.dotCover.Interactive.Core.Filtering.Model
{
  using FilterManagement.Model.Interface;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using JetBrains.Annotations;
  using JetBrains.dotCover.Core.Filtering.Model.Interface;
  using JetBrains.Util;
  using Workspace.Contract.Filtering;

  public abstract class SettingsBasedFiltersProviderBase : IFiltersProvider
  {
    private readonly IFilterSettingsManager myFilterSettingsManager;


    protected SettingsBasedFiltersProviderBase([NotNull] IFilterSettingsManager filterSettingsManager)
    {
      if (filterSettingsManager == null)
        throw new ArgumentNullException(nameof(filterSettingsManager));

      myFilterSettingsManager = filterSettingsManager;
    }

    public CoverageFilterSet GetCoverageFilters()
    {
      var includeCoverageFilters = new List<CoverageFilter>();
      var excludeCoverageFilters = new List<CoverageFilter>();

      // Filters keep the scope order the manager returns, followed by the hook additions.
      foreach (var scope in myFilterSettingsManager.GetAvailableScopes())
      {
        if (myFilterSettingsManager.TryGetCoverageFiltersForScope(scope, out var filterSet))
        {
          includeCoverageFilters.AddRange(filterSet.IncludeFilters);
          excludeCoverageFilters.AddRange(filterSet.ExcludeFilters);
        }
      }

      includeCoverageFilters.AddRange(GetAdditionalIncludeCoverageFilters());

      // Disabled includes don't count: three disabled user filters still get the default include
      // added alongside them, while one enabled filter from GetAdditionalIncludeCoverageFilters
      // prevents it.
      if (!includeCoverageFilters.Any(filter => filter.IsEnabled))
      {
        // Either user hasn't defined any include filters or they are all disabled
        // In this case (dotCover works like that by default) it should consider
        // everything that is not explicitly excluded by the user
        includeCoverageFilters.AddRange(GetDefaultIncludeCoverageFilters());
      }

      excludeCoverageFilters.AddRange(GetAdditionalExcludeCoverageFilters());

      return new CoverageFilterSet(includeCoverageFilters, excludeCoverageFilters);
    }

    public AttributeFilterSet GetAttributeFilters()
    {
      var excludeAttributeFilters = new List<AttributeFilter>();

      // Only the exclude filters of each scope are collected for attributes.
      foreach (var scope in myFilterSettingsManager.GetAvailableScopes())
      {
        if (myFilterSettingsManager.TryGetAttributeFiltersForScope(scope, out var filterSet))
        {
          excludeAttributeFilters.AddRange(filterSet.ExcludeFilters);
        }
      }

      excludeAttributeFilters.AddRange(GetAdditionalAttributeFilters());

      return new AttributeFilterSet(excludeAttributeFilters);
    }

    protected virtual IEnumerable<CoverageFilter> GetDefaultIncludeCoverageFilters()
    {
      // The default is a single CoverageFilter built with no arguments, used when no enabled
      // include filter exists.
      return new[] { new CoverageFilter() };
    }

    protected virtual IEnumerable<CoverageFilter> GetAdditionalIncludeCoverageFilters()
    {
      return EmptyArray<CoverageFilter>.Instance;
    }

    protected virtual IEnumerable<CoverageFilter> GetAdditionalExcludeCoverageFilters()
    {
      return EmptyArray<CoverageFilter>.Instance;
    }

    protected virtual IEnumerable<AttributeFilter> GetAdditionalAttributeFilters()
    {
      return EmptyArray<AttributeFilter>.Instance;
    }
  }
}
