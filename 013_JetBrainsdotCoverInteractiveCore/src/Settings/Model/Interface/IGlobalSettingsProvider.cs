/*
 * Any settings entry, chosen by an expression over its key type, comes back as a property tied to
 * the given lifetime.
 */
using System;
using System.Linq.Expressions;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.Interactive.Core.Settings.Model.Interface
{
  /// <summary>
  /// Application-wide settings as live properties.
  /// </summary>
  public interface IGlobalSettingsProvider
  {
    IProperty<TValue> GetValueProperty<TKey, TValue>(Lifetime lifetime, Expression<Func<TKey, TValue>> entry);
  }
}
