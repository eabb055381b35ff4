// Stand-in for the IDE platform's settings store (JetBrains.Application.Settings.IContextBoundSettingsStore): the
// entries of settings keys, named by a lambda on the key class (`(FilteringSettings s) => s.ExcludeSystemAssemblies`).
using System;
using System.Linq.Expressions;

namespace JetBrains.Application.Settings
{
  public interface IContextBoundSettingsStore
  {
    /// <summary>The value set, or the default of the entry's SettingsEntry attribute.</summary>
    TValue GetValue<TKey, TValue>(Expression<Func<TKey, TValue>> entry);

    void SetValue<TKey, TValue>(Expression<Func<TKey, TValue>> entry, TValue value);
  }
}
