using JetBrains.DataFlow;

namespace JetBrains.Common.Util
{
  public static class DictionaryEventsEx
  {
    /// <summary>
    /// The value under the key, or the default when there is none.
    /// </summary>
    public static TValue GetValueSafe<TKey, TValue>(this IDictionaryEvents<TKey, TValue> dictionary, TKey key) =>
      dictionary.TryGetValue(key, out var value) ? value : default(TValue);
  }
}
