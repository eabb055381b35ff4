// Stand-in for the maker's utility library (JetBrains.Util.WeakToStrongDictionary): a map whose keys are held weakly,
// so an entry goes when its key is collected.
using System.Runtime.CompilerServices;

namespace JetBrains.Util
{
  public class WeakToStrongDictionary<TKey, TValue> where TKey : class
  {
    private readonly ConditionalWeakTable<TKey, StrongBox<TValue>> myTable = new ConditionalWeakTable<TKey, StrongBox<TValue>>();

    public bool TryGetValue(TKey key, out TValue value)
    {
      var found = myTable.TryGetValue(key, out var box);
      value = found ? box.Value : default(TValue);
      return found;
    }

    public TValue this[TKey key]
    {
      set => myTable.GetOrCreateValue(key).Value = value;
    }
  }
}
