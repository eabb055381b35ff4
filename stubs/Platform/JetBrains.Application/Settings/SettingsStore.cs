// Stand-in for the IDE platform's settings (JetBrains.Application.Settings: SettingsKeyAttribute,
// SettingsEntryAttribute, ContextRange, BindToContextFlags, ISettingsStore, IContextBoundSettingsStore(Live), SettingsStoreEx): settings keys (classes whose
// fields are entries with defaults), a store that keeps the entries' values, and its views bound to a context, plain
// or live. Plain: one in-memory layer that every context range reads and writes; an entry starts at its attribute's
// default (else its type's); the live property of an entry is shared, so a change is seen by every reader and
// written to the store.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using JetBrains.Application.DataContext;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Application.Settings
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class SettingsKeyAttribute : Attribute
  {
    public SettingsKeyAttribute(Type parent, string description)
    {
    }

    public string KeyNameOverride { get; set; }
  }

  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public sealed class SettingsEntryAttribute : Attribute
  {
    public SettingsEntryAttribute(object defaultValue, string description)
    {
      DefaultValue = defaultValue;
    }

    public object DefaultValue { get; }
  }

  /// <summary>The root key of the IDE's environment settings.</summary>
  [SettingsKey(typeof(object), "Environment")]
  public class EnvironmentSettings
  {
  }

  public sealed class ContextRange
  {
    public static readonly ContextRange ApplicationWide = new ContextRange(nameof(ApplicationWide));

    private ContextRange(string name)
    {
      Name = name;
    }

    public string Name { get; }

    /// <summary>The layers that apply where the data context points (a solution, a project).</summary>
    public static ContextRange Smart(IDataContext dataContext) => new ContextRange(nameof(Smart));

    public static ContextRange Smart(Func<Lifetime, DataContexts, IDataContext> context) => new ContextRange(nameof(Smart));

    public override string ToString() => Name;
  }

  [Flags]
  public enum BindToContextFlags
  {
    Normal = 0,
    NeverAddUseMount = 1
  }

  public interface ISettingsStore
  {
    IContextBoundSettingsStore BindToContextTransient(ContextRange contextRange, BindToContextFlags flags = BindToContextFlags.Normal);
    IContextBoundSettingsStoreLive BindToContextLive(Lifetime lifetime, ContextRange contextRange, BindToContextFlags flags = BindToContextFlags.Normal);

    /// <summary>A view of the mount points only.</summary>
    IContextBoundSettingsStore BindToMountPoints(IList<ISettingsStorageMountPoint> mountPoints, object context, BindToContextFlags flags);

    /// <summary>The entry's value in the context the data context picks.</summary>
    TValue GetValue<TKey, TValue>(Func<Lifetime, DataContexts, IDataContext> context, Expression<Func<TKey, TValue>> entry);
  }

  public interface IContextBoundSettingsStore
  {
    TValue GetValue<TKey, TValue>(Expression<Func<TKey, TValue>> entry);
    void SetValue<TKey, TValue>(Expression<Func<TKey, TValue>> entry, TValue value);
  }

  public interface IContextBoundSettingsStoreLive : IContextBoundSettingsStore
  {
    IProperty<TValue> GetValueProperty<TKey, TValue>(Lifetime lifetime, Expression<Func<TKey, TValue>> entry);

    /// <summary>The mount points the view reads.</summary>
    IEnumerable<ISettingsStorageMountPoint> InvolvedMountPoints { get; }

    ISettingsStore SettingsStore { get; }
  }

  public class SettingsStore : ISettingsStore, IContextBoundSettingsStoreLive
  {
    private readonly Dictionary<MemberInfo, object> myValues = new Dictionary<MemberInfo, object>();
    private readonly Dictionary<MemberInfo, object> myProperties = new Dictionary<MemberInfo, object>();

    public IContextBoundSettingsStore BindToContextTransient(ContextRange contextRange, BindToContextFlags flags = BindToContextFlags.Normal) => this;
    public IContextBoundSettingsStoreLive BindToContextLive(Lifetime lifetime, ContextRange contextRange, BindToContextFlags flags = BindToContextFlags.Normal) => this;

    public IContextBoundSettingsStore BindToMountPoints(IList<ISettingsStorageMountPoint> mountPoints, object context, BindToContextFlags flags) => this;

    /// <summary>The one layer mounts nothing.</summary>
    public IEnumerable<ISettingsStorageMountPoint> InvolvedMountPoints => new ISettingsStorageMountPoint[0];

    ISettingsStore IContextBoundSettingsStoreLive.SettingsStore => this;

    public TValue GetValue<TKey, TValue>(Func<Lifetime, DataContexts, IDataContext> context, Expression<Func<TKey, TValue>> entry) =>
      GetValue(entry);

    public TValue GetValue<TKey, TValue>(Expression<Func<TKey, TValue>> entry)
    {
      var member = Entry(entry);
      lock (myValues)
        if (myValues.TryGetValue(member, out var value))
          return (TValue) value;
      var defaultValue = member.GetCustomAttribute<SettingsEntryAttribute>()?.DefaultValue;
      if (defaultValue is TValue typed) return typed;
      return defaultValue is IConvertible ? (TValue) Convert.ChangeType(defaultValue, typeof(TValue)) : default(TValue);
    }

    public void SetValue<TKey, TValue>(Expression<Func<TKey, TValue>> entry, TValue value)
    {
      var member = Entry(entry);
      object property;
      lock (myValues)
      {
        myValues[member] = value;
        myProperties.TryGetValue(member, out property);
      }
      if (property != null) ((IProperty<TValue>) property).Value = value;
    }

    public IProperty<TValue> GetValueProperty<TKey, TValue>(Lifetime lifetime, Expression<Func<TKey, TValue>> entry)
    {
      var member = Entry(entry);
      lock (myValues)
        if (myProperties.TryGetValue(member, out var existing))
          return (IProperty<TValue>) existing;
      var property = new Property<TValue>(Lifetime.Eternal, member.DeclaringType?.Name + "." + member.Name, GetValue(entry));
      lock (myValues)
      {
        if (myProperties.TryGetValue(member, out var raced)) return (IProperty<TValue>) raced;
        myProperties[member] = property;
      }
      property.Change.Advise(Lifetime.Eternal, args =>
      {
        lock (myValues) myValues[member] = property.Value;
      });
      return property;
    }

    private static MemberInfo Entry(LambdaExpression entry) =>
      (entry.Body as MemberExpression)?.Member ?? throw new ArgumentException($"{entry} names no settings entry", nameof(entry));
  }

  public static class SettingsStoreEx
  {
    /// <summary>Reads the entry in the layers the data context chooses.</summary>
    public static TValue GetValue<TKey, TValue>(this ISettingsStore store, IDataContext context, Expression<Func<TKey, TValue>> entry) =>
      store.BindToContextTransient(ContextRange.Smart(context)).GetValue(entry);

    /// <summary>Reads the entry in the context; the key indices (of indexed entries) are not kept here.</summary>
    public static TValue GetValue<TKey, TValue>(this ISettingsStore store, IDataContext context, Expression<Func<TKey, TValue>> entry,
      IDictionary<SettingsKey, object> keyIndices) => store.GetValue(context, entry);
  }
}
