// Stand-in for the maker's utility library (JetBrains.Util.TypeHierarchyMap, TypeHierarchyMapCached): values
// registered for types; a type gets the value of the nearest registered type among its base classes, then of an
// interface it implements (null when none), the cached map remembering each answer.
using System;
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.Util
{
  public class TypeHierarchyMap<T> where T : class
  {
    private readonly Dictionary<Type, T> myValues = new Dictionary<Type, T>();

    public virtual void Add(Type type, T value) => myValues[type] = value;

    public virtual T this[Type type] => Find(type);

    protected T Find(Type type)
    {
      for (var current = type; current != null; current = current.BaseType)
        if (myValues.TryGetValue(current, out var value))
          return value;
      foreach (var @interface in type.GetInterfaces().OrderByDescending(x => x.GetInterfaces().Length))
        if (myValues.TryGetValue(@interface, out var value))
          return value;
      return null;
    }
  }

  public class TypeHierarchyMapCached<T> : TypeHierarchyMap<T> where T : class
  {
    private readonly Dictionary<Type, T> myCache = new Dictionary<Type, T>();

    public override void Add(Type type, T value)
    {
      base.Add(type, value);
      myCache.Clear();
    }

    public override T this[Type type]
    {
      get
      {
        if (!myCache.TryGetValue(type, out var value)) myCache[type] = value = Find(type);
        return value;
      }
    }
  }
}
