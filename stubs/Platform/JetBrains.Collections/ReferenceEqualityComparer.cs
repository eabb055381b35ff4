// Stand-in for the maker's collections library (JetBrains.Collections.ReferenceEqualityComparer): compares by
// object identity.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace JetBrains.Collections
{
  public sealed class ReferenceEqualityComparer<T> : IEqualityComparer<T> where T : class
  {
    public static readonly ReferenceEqualityComparer<T> Default = new ReferenceEqualityComparer<T>();

    public bool Equals(T x, T y) => ReferenceEquals(x, y);

    public int GetHashCode(T obj) => RuntimeHelpers.GetHashCode(obj);
  }
}
