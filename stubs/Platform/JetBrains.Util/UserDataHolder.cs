// Stand-in for the maker's utility library (JetBrains.Util.Key, IUserDataHolder, UserDataHolder): a bag of
// values under typed keys, compared by identity.
using System;
using System.Collections.Generic;

namespace JetBrains.Util
{
  public class Key<T>
  {
    public Key(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public override string ToString() => Name;
  }

  public interface IUserDataHolder
  {
    T GetData<T>(Key<T> key);
    void PutData<T>(Key<T> key, T value);
  }

  public class UserDataHolder : IUserDataHolder
  {
    private readonly Dictionary<object, object> myData = new Dictionary<object, object>();

    public T GetData<T>(Key<T> key) => myData.TryGetValue(key, out var value) ? (T) value : default(T);

    public void PutData<T>(Key<T> key, T value) => myData[key] = value;

    public IEnumerable<KeyValuePair<object, object>> EnumerateData() => myData;
  }

  public static class UserDataHolderEx
  {
    /// <summary>The value under the key; made by the factory and kept when there is none. Takes no lock.</summary>
    public static T GetOrCreateDataNoLock<T>(this IUserDataHolder holder, Key<T> key, Func<T> factory)
    {
      var value = holder.GetData(key);
      if (value != null) return value;
      value = factory();
      holder.PutData(key, value);
      return value;
    }
  }
}
