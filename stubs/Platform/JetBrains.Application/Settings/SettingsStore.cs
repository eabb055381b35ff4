// Stand-in for the IDE platform's settings store (JetBrains.Application.Settings.SettingsStore): a working in-memory
// store of one layer. An entry is named by its key class and member; it gives its SettingsEntry default until set.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Application.Settings
{
  public class SettingsStore : ISettingsStore
  {
    private readonly object myLock = new object();
    private readonly Dictionary<string, object> myValues = new Dictionary<string, object>();
    private readonly Signal<string> myChanged = new Signal<string>("SettingsStore.Changed");

    public IContextBoundSettingsStore BindToContextTransient(ContextRange context, BindToContextFlags flags = BindToContextFlags.Normal) =>
      new Binding(this);

    public IContextBoundSettingsStoreLive BindToContextLive(Lifetime lifetime, ContextRange context, BindToContextFlags flags = BindToContextFlags.Normal) =>
      new Binding(this);

    private static MemberInfo GetEntryMember(LambdaExpression entry)
    {
      var body = entry.Body is UnaryExpression unary ? unary.Operand : entry.Body;
      return ((MemberExpression) body).Member;
    }

    private static string GetEntryName(LambdaExpression entry)
    {
      var member = GetEntryMember(entry);
      return member.DeclaringType.FullName + "." + member.Name;
    }

    private sealed class Binding : IContextBoundSettingsStoreLive
    {
      private readonly SettingsStore myStore;

      public Binding(SettingsStore store)
      {
        myStore = store;
      }

      public TValue GetValue<TKey, TValue>(Expression<Func<TKey, TValue>> entry)
      {
        lock (myStore.myLock)
        {
          if (myStore.myValues.TryGetValue(GetEntryName(entry), out var value))
            return (TValue) value;
        }
        var defaultValue = GetEntryMember(entry).GetCustomAttribute<SettingsEntryAttribute>()?.DefaultValue;
        return defaultValue == null ? default(TValue) : (TValue) defaultValue;
      }

      public void SetValue<TKey, TValue>(Expression<Func<TKey, TValue>> entry, TValue value)
      {
        var name = GetEntryName(entry);
        lock (myStore.myLock)
        {
          if (myStore.myValues.TryGetValue(name, out var old) && Equals(old, value)) return;
          myStore.myValues[name] = value;
        }
        myStore.myChanged.Fire(name);
      }

      public IProperty<TValue> GetValueProperty<TKey, TValue>(Lifetime lifetime, Expression<Func<TKey, TValue>> entry)
      {
        var name = GetEntryName(entry);
        var property = new Property<TValue>(lifetime, name, GetValue(entry));
        myStore.myChanged.Advise(lifetime, changed => { if (changed == name) property.Value = GetValue(entry); });
        property.Change.Advise(lifetime, args => SetValue(entry, args.New));
        return property;
      }
    }
  }
}
