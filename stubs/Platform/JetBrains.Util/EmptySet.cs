// Stand-in for the maker's utility library (JetBrains.Util.EmptySet): one shared empty set that can't be changed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.Util
{
  /// <summary>
  /// A single shared set that is always empty: queries answer as for no items, Add, UnionWith and
  /// SymmetricExceptWith throw NotSupportedException, and removing or clearing does nothing.
  /// </summary>
  public sealed class EmptySet<T> : ISet<T>, IReadOnlyCollection<T>
  {
    public static readonly EmptySet<T> Instance = new EmptySet<T>();
    public static ISet<T> InstanceSet => Instance;

    private EmptySet()
    {
    }

    public int Count => 0;
    public bool IsReadOnly => true;
    public IEnumerator<T> GetEnumerator() => Enumerable.Empty<T>().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public bool Contains(T item) => false;
    public void CopyTo(T[] array, int arrayIndex) { }
    public bool IsSubsetOf(IEnumerable<T> other) => true;
    public bool IsProperSubsetOf(IEnumerable<T> other) => other.Any();
    public bool IsSupersetOf(IEnumerable<T> other) => !other.Any();
    public bool IsProperSupersetOf(IEnumerable<T> other) => false;
    public bool Overlaps(IEnumerable<T> other) => false;
    public bool SetEquals(IEnumerable<T> other) => !other.Any();
    public bool Add(T item) => throw new NotSupportedException("The empty set can't be changed");
    void ICollection<T>.Add(T item) => throw new NotSupportedException("The empty set can't be changed");
    public void UnionWith(IEnumerable<T> other) => throw new NotSupportedException("The empty set can't be changed");
    public void IntersectWith(IEnumerable<T> other) { }
    public void ExceptWith(IEnumerable<T> other) { }
    public void SymmetricExceptWith(IEnumerable<T> other) => throw new NotSupportedException("The empty set can't be changed");
    public bool Remove(T item) => false;
    public void Clear() { }
  }
}
