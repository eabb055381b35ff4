using System.Collections;
using System.Collections.Generic;

namespace JetBrains.Common.Util.MemoryMappedStorage
{
  /// <summary>
  /// Enumerates the elements of a section as they are written: TryGetNext returns false while no
  /// further element is committed, and true again once one is.
  /// </summary>
  public interface IStreamingSectionEnumerator<T> : IEnumerator<T>
  {
    bool TryGetNext(out T element);
  }

  /// <summary>
  /// A section of fixed-size elements, read by index.
  /// </summary>
  public interface IIndexableStreamingSection<T> : IEnumerable<T>
  {
    /// <summary>
    /// Elements committed so far.
    /// </summary>
    long CurrentCount { get; }

    T this[long index] { get; }

    new IStreamingSectionEnumerator<T> GetEnumerator();
  }

  /// <summary>
  /// Common part of the enumerators: MoveNext is TryGetNext.
  /// </summary>
  public abstract class StreamingSectionEnumeratorBase<T> : IStreamingSectionEnumerator<T>
  {
    public abstract bool TryGetNext(out T element);

    public T Current { get; private set; }

    object IEnumerator.Current => Current;

    public bool MoveNext()
    {
      if (!TryGetNext(out var element))
        return false;
      Current = element;
      return true;
    }

    public abstract void Reset();

    public void Dispose()
    {
    }
  }
}
