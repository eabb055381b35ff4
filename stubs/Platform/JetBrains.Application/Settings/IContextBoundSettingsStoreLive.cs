// Stand-in for the IDE platform's settings store (JetBrains.Application.Settings.IContextBoundSettingsStoreLive): a
// binding whose entries can be followed as properties.
using System;
using System.Linq.Expressions;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Application.Settings
{
  public interface IContextBoundSettingsStoreLive : IContextBoundSettingsStore
  {
    /// <summary>A property of the entry's value while the lifetime lives: it changes when the entry is set, and setting
    /// it sets the entry.</summary>
    IProperty<TValue> GetValueProperty<TKey, TValue>(Lifetime lifetime, Expression<Func<TKey, TValue>> entry);
  }
}
