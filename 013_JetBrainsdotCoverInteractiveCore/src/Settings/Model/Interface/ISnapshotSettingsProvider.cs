using System;
using System.Linq.Expressions;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.Interactive.Core.Settings.Model.Interface
{
  /// <summary>
  /// The settings a snapshot's client model reads and writes, as live properties.
  /// </summary>
  public interface ISnapshotSettingsProvider
  {
    IProperty<TValue> GetValueProperty<TKey, TValue>(Lifetime lifetime, Expression<Func<TKey, TValue>> entry);
  }
}
