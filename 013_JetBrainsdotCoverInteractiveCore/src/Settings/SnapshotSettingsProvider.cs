using System;
using System.Linq.Expressions;
using JetBrains.Application.Settings;
using JetBrains.DataFlow;
using JetBrains.dotCover.Interactive.Core.Settings.Model.Interface;
using JetBrains.dotCover.Workspace;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.Interactive.Core.Settings
{
  /// <summary>
  /// A snapshot's presentation settings are kept application-wide, so every snapshot opens as the last one was left.
  /// </summary>
  [SnapshotClientModelComponent]
  internal class SnapshotSettingsProvider : ISnapshotSettingsProvider
  {
    private readonly IContextBoundSettingsStoreLive mySettingsStore;

    public SnapshotSettingsProvider(Lifetime lifetime, ISettingsStore settingsStore)
    {
      mySettingsStore = settingsStore.BindToContextLive(lifetime, ContextRange.ApplicationWide);
    }

    public IProperty<TValue> GetValueProperty<TKey, TValue>(Lifetime lifetime, Expression<Func<TKey, TValue>> entry) =>
      mySettingsStore.GetValueProperty(lifetime, entry);
  }
}
