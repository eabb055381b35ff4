/*
 * Reads application-wide settings entries as live properties that follow later changes to the
 * store.
 */
using System;
using System.Linq.Expressions;
using JetBrains.Application;
using JetBrains.Application.Settings;
using JetBrains.DataFlow;
using JetBrains.dotCover.Interactive.Core.Settings.Model.Interface;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.Interactive.Core.Settings
{
  [ShellComponent]
  public class GlobalSettingsProvider : IGlobalSettingsProvider
  {
    private readonly ISettingsStore mySettingsStore;

    public GlobalSettingsProvider(ISettingsStore settingsStore)
    {
      mySettingsStore = settingsStore;
    }

    /// <summary>
    /// Each call binds the store anew for the given lifetime, so both the binding and the property
    /// end with that lifetime.
    /// </summary>
    public IProperty<TValue> GetValueProperty<TKey, TValue>(Lifetime lifetime, Expression<Func<TKey, TValue>> entry) =>
      mySettingsStore.BindToContextLive(lifetime, ContextRange.ApplicationWide).GetValueProperty(lifetime, entry);
  }
}
