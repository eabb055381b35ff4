/*
 * Extends the settings-based filter provider by adding system-module exclusions when asked to.
 * Each time exclude filters are gathered, it reads the ExcludeSystemAssemblies setting
 * application-wide and keeps whatever the base class contributes. It then adds the filters from
 * the system-module provider when the setting is true.
 */
namespace JetBrains.dotCover.Interactive.Core.Filtering.Model
{
  using Application;
  using Application.Settings;
  using System;
  using System.Collections.Generic;
  using FilterManagement.Model.Interface;
  using Interface;
  using JetBrains.Annotations;
  using JetBrains.dotCover.Core.Filtering.Model.Interface;
  using JetBrains.Util;
  using Workspace.Contract.Filtering;

  [ShellComponent]
  public class CoverApplicationFiltersProvider :
    SettingsBasedFiltersProviderBase,
    ICoverApplicationFiltersProvider
  {
    private readonly ISettingsStore mySettingsStore;

    private readonly ISystemModuleFiltersProvider mySystemModuleFiltersProvider;


    public CoverApplicationFiltersProvider(
      [NotNull] ISettingsStore settingsStore,
      [NotNull] IFilterSettingsManager filterSettingsManager,
      [NotNull] ISystemModuleFiltersProvider systemModuleFiltersProvider)
      : base(filterSettingsManager)
    {
      if (settingsStore == null)
        throw new ArgumentNullException(nameof(settingsStore));
      if (systemModuleFiltersProvider == null)
        throw new ArgumentNullException(nameof(systemModuleFiltersProvider));

      mySettingsStore = settingsStore;
      mySystemModuleFiltersProvider = systemModuleFiltersProvider;
    }


    protected override IEnumerable<CoverageFilter> GetAdditionalExcludeCoverageFilters()
    {
      // Read through a transient binding on every call, so a changed setting applies to the next
      // filter set built; it defaults to true in FilteringSettings.
      var excludeSystemAssemblies = mySettingsStore
        .BindToContextTransient(ContextRange.ApplicationWide)
        .GetValue((FilteringSettings s) => s.ExcludeSystemAssemblies);

      // Whatever the base class supplies comes first, ahead of any system-module filters.
      var excludeFilters = new List<CoverageFilter>().AddRangeFluent(base.GetAdditionalExcludeCoverageFilters());

      if (excludeSystemAssemblies)
      {
        excludeFilters.AddRange(mySystemModuleFiltersProvider.GetExcludeFilters());
      }

      return excludeFilters;
    }
  }
}
