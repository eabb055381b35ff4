// Stand-in for the IDE platform's settings (JetBrains.Application.Settings): settings classes marked with
// SettingsKey, whose fields marked with SettingsEntry carry defaults, read and written through a store. Plain: one
// store in memory for every context; a value not written reads as its entry's default.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using JetBrains.Application.DataContext;

namespace JetBrains.Application.Settings
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class SettingsKeyAttribute : Attribute
  {
    public SettingsKeyAttribute(Type parent, string description)
    {
      Parent = parent;
      Description = description;
    }

    public Type Parent { get; }
    public string Description { get; }
  }

  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public sealed class SettingsEntryAttribute : Attribute
  {
    public SettingsEntryAttribute(object defaultValue, string description)
    {
      DefaultValue = defaultValue;
      Description = description;
    }

    public object DefaultValue { get; }
    public string Description { get; }
  }

  /// <summary>Which settings layers a bound store reads and writes: all of the application, or those a data context
  /// chooses (its solution's, say). Plain: the one store has one layer.</summary>
  public sealed class ContextRange
  {
    public static readonly ContextRange ApplicationWide = new ContextRange(null);

    private ContextRange(IDataContext dataContext)
    {
      DataContext = dataContext;
    }

    public IDataContext DataContext { get; }

    public static ContextRange Smart(IDataContext dataContext) => new ContextRange(dataContext);
  }

  public interface IContextBoundSettingsStore
  {
    TValue GetValue<TKey, TValue>(Expression<Func<TKey, TValue>> entry);
    void SetValue<TKey, TValue>(Expression<Func<TKey, TValue>> entry, TValue value);
  }

  public interface ISettingsStore
  {
    IContextBoundSettingsStore BindToContextTransient(ContextRange range);
    TValue GetValue<TKey, TValue>(IDataContext context, Expression<Func<TKey, TValue>> entry);
  }

  public class SettingsStore : ISettingsStore, IContextBoundSettingsStore
  {
    private readonly Dictionary<MemberInfo, object> myValues = new Dictionary<MemberInfo, object>();

    public IContextBoundSettingsStore BindToContextTransient(ContextRange range) => this;

    public TValue GetValue<TKey, TValue>(IDataContext context, Expression<Func<TKey, TValue>> entry) => GetValue(entry);

    public TValue GetValue<TKey, TValue>(Expression<Func<TKey, TValue>> entry)
    {
      var member = EntryOf(entry);
      lock (myValues)
        if (myValues.TryGetValue(member, out var value))
          return (TValue) value;
      var defaultValue = member.GetCustomAttribute<SettingsEntryAttribute>()?.DefaultValue;
      return defaultValue == null ? default(TValue) : (TValue) Convert.ChangeType(defaultValue, typeof(TValue));
    }

    public void SetValue<TKey, TValue>(Expression<Func<TKey, TValue>> entry, TValue value)
    {
      lock (myValues) myValues[EntryOf(entry)] = value;
    }

    private static MemberInfo EntryOf(LambdaExpression entry) =>
      (entry.Body as MemberExpression)?.Member ?? throw new ArgumentException("A settings entry is a field or property of a settings class", nameof(entry));
  }

  public static class SettingsStoreEx
  {
    /// <summary>Reads the entry in the context; the key indices (of indexed entries) are not kept here.</summary>
    public static TValue GetValue<TKey, TValue>(this ISettingsStore store, IDataContext context, Expression<Func<TKey, TValue>> entry,
      IDictionary<SettingsKey, object> keyIndices) => store.GetValue(context, entry);
  }

  /// <summary>A settings class, as a key of an index.</summary>
  public sealed class SettingsKey
  {
  }
}
