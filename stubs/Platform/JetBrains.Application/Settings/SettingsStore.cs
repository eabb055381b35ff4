// Stand-in for the IDE platform's settings (JetBrains.Application.Settings): settings keys (classes whose fields are
// entries with defaults), a store that keeps the entries' values, and its view bound to a context. Plain: one
// in-memory layer; every context range reads and writes it.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using JetBrains.Application.DataContext;
using JetBrains.Lifetimes;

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

  /// <summary>The root key of the IDE's environment settings.</summary>
  [SettingsKey(typeof(object), "Environment")]
  public class EnvironmentSettings
  {
  }


  public interface ISettingsStore
  {
    IContextBoundSettingsStore BindToContextTransient(ContextRange contextRange);

    /// <summary>A view bound to the range for the lifetime, following changes.</summary>
    IContextBoundSettingsStoreLive BindToContextLive(Lifetime lifetime, ContextRange contextRange);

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

  public class SettingsStore : ISettingsStore, IContextBoundSettingsStoreLive
  {
    private readonly Dictionary<MemberInfo, object> myValues = new Dictionary<MemberInfo, object>();

    public IContextBoundSettingsStore BindToContextTransient(ContextRange contextRange) => this;

    public IContextBoundSettingsStoreLive BindToContextLive(Lifetime lifetime, ContextRange contextRange) => this;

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
      var attribute = member.GetCustomAttribute<SettingsEntryAttribute>();
      return attribute?.DefaultValue is TValue defaultValue ? defaultValue : default(TValue);
    }

    public void SetValue<TKey, TValue>(Expression<Func<TKey, TValue>> entry, TValue value)
    {
      lock (myValues) myValues[Entry(entry)] = value;
    }

    private static MemberInfo Entry(LambdaExpression entry) =>
      (entry.Body as MemberExpression)?.Member ?? throw new ArgumentException("A settings entry is a field or property of a settings key", nameof(entry));
  }
}
