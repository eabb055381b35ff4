// Stand-in for the maker's utility library (JetBrains.Util.Caches.DirectMappedCache): a fixed number of slots, a key
// goes to the slot of its hash and replaces what was there.
using System;
using System.Collections.Generic;

namespace JetBrains.Util.Caches
{
  public class DirectMappedCache<TKey, TValue>
  {
    private readonly KeyValuePair<TKey, TValue>[] myEntries;
    private readonly bool[] myFilled;
    private readonly IEqualityComparer<TKey> myComparer;
    private readonly object myLock = new object();

    public DirectMappedCache(int size, IEqualityComparer<TKey> comparer = null)
    {
      myEntries = new KeyValuePair<TKey, TValue>[size];
      myFilled = new bool[size];
      myComparer = comparer ?? EqualityComparer<TKey>.Default;
    }

    /// <summary>The cached value of the key, else the factory's, which takes the key's slot.</summary>
    public TValue GetOrCreate(TKey key, Func<TKey, TValue> factory)
    {
      var slot = (myComparer.GetHashCode(key) & int.MaxValue) % myEntries.Length;
      lock (myLock)
      {
        if (myFilled[slot] && myComparer.Equals(myEntries[slot].Key, key))
          return myEntries[slot].Value;
      }
      var value = factory(key);
      lock (myLock)
      {
        myEntries[slot] = new KeyValuePair<TKey, TValue>(key, value);
        myFilled[slot] = true;
      }
      return value;
    }
  }
}
