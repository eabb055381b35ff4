// Stand-in for the IDE platform's settings (JetBrains.Application.Settings: ISettingsStore, ContextRange,
// IContextBoundSettingsStoreLive): typed settings keys whose entries are read and written in a context. Plain: an
// in-memory store, one value per context and entry (the key type and member named by the expression), each entry
// starting at its type's default; the live property of an entry is shared, so a change is seen by every reader.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Application.Settings
{
  public sealed class ContextRange
  {
    public static readonly ContextRange ApplicationWide = new ContextRange(nameof(ApplicationWide));

    private ContextRange(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public override string ToString() => Name;
  }

  public interface ISettingsStore
  {
    IContextBoundSettingsStoreLive BindToContextLive(Lifetime lifetime, ContextRange contextRange);
  }

  public interface IContextBoundSettingsStoreLive
  {
    IProperty<TValue> GetValueProperty<TKey, TValue>(Lifetime lifetime, Expression<Func<TKey, TValue>> entry);
  }

  public class SettingsStore : ISettingsStore
  {
    private readonly Dictionary<string, object> myEntries = new Dictionary<string, object>();

    public IContextBoundSettingsStoreLive BindToContextLive(Lifetime lifetime, ContextRange contextRange) => new BoundStore(this, contextRange);

    private IProperty<TValue> GetEntry<TKey, TValue>(ContextRange contextRange, Expression<Func<TKey, TValue>> entry)
    {
      var member = entry.Body is MemberExpression memberExpression
        ? memberExpression.Member.Name
        : throw new ArgumentException($"{entry} names no settings entry", nameof(entry));
      var name = contextRange + "/" + typeof(TKey).FullName + "." + member;
      lock (myEntries)
      {
        if (!myEntries.TryGetValue(name, out var property))
          myEntries.Add(name, property = new Property<TValue>(Lifetime.Eternal, name, default(TValue)));
        return (IProperty<TValue>) property;
      }
    }

    private sealed class BoundStore : IContextBoundSettingsStoreLive
    {
      private readonly SettingsStore myStore;
      private readonly ContextRange myContextRange;

      public BoundStore(SettingsStore store, ContextRange contextRange)
      {
        myStore = store;
        myContextRange = contextRange;
      }

      public IProperty<TValue> GetValueProperty<TKey, TValue>(Lifetime lifetime, Expression<Func<TKey, TValue>> entry) =>
        myStore.GetEntry(myContextRange, entry);
    }
  }
}
