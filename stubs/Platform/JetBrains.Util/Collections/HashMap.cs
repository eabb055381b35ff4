// Stand-in for the maker's utility library (JetBrains.Util.Collections.HashMap): a hash-based dictionary.
using System.Collections.Generic;

namespace JetBrains.Util.Collections
{
  public class HashMap<TKey, TValue> : Dictionary<TKey, TValue>
  {
  }
}
