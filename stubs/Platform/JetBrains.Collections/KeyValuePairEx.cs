// Stand-in for the maker's collections library (JetBrains.Collections.KeyValuePairEx): taking a key-value pair apart
// in a deconstruction, which the framework's KeyValuePair cannot do on .NET Framework.
using System.Collections.Generic;

namespace JetBrains.Collections
{
  public static class KeyValuePairEx
  {
    public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
    {
      key = pair.Key;
      value = pair.Value;
    }
  }
}
