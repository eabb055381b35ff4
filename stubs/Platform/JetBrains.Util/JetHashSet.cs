// Stand-in for the maker's utility library (JetBrains.Util.JetHashSet): a hash set, with a shared empty one and
// ToJetHashSet with a comparer.
using System.Collections.Generic;

namespace JetBrains.Util
{
  public class JetHashSet<T> : HashSet<T>, IReadOnlySet<T>
  {
    /// <summary>An empty set for reading; nothing should be added to it.</summary>
    public static readonly JetHashSet<T> Empty = new JetHashSet<T>();

    public JetHashSet()
    {
    }

    public JetHashSet(IEqualityComparer<T> comparer) : base(comparer ?? EqualityComparer<T>.Default)
    {
    }

    public static JetHashSet<T> NewInstance() => new JetHashSet<T>();

    public JetHashSet(IEnumerable<T> items, IEqualityComparer<T> comparer = null) : base(items, comparer ?? EqualityComparer<T>.Default)
    {
    }
  }

  public static class JetHashSetEx
  {
    public static JetHashSet<T> ToJetHashSet<T>(this IEnumerable<T> source, IEqualityComparer<T> comparer) => new JetHashSet<T>(source, comparer);
  }
}
