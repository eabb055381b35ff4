/*
 * Base classes that turn a section's raw content into typed elements, with the subclass's
 * ReadElement saying how one element is read. The indexable kind gets a fixed stride by running
 * ReadElement once against a reader that only counts bytes, then reads element i from offset i
 * times that stride. The enumerable kind reads elements back to back, each starting where the
 * reader of the one before stopped. Both throw ObjectDisposedException once their lifetime has
 * ended.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Common.MemoryMappedStorage;
using JetBrains.Common.Util.MemoryMappedStorage.Impl;
using JetBrains.Lifetimes;

namespace JetBrains.Common.Util.MemoryMappedStorage
{
  /// <summary>
  /// Elements of one fixed size, read from the section's content by index. The size is what reading
  /// one element takes, measured once.
  /// </summary>
  public abstract class IndexableStreamingSection<T> : IIndexableStreamingSection<T>
  {
    private readonly Lifetime myLifetime;
    private readonly IReadonlyMemoryMappedSection mySection;
    /// <summary>
    /// 0 until ElementSize first measures it, then kept.
    /// </summary>
    private int myElementSize;

    protected IndexableStreamingSection(Lifetime lifetime, [NotNull] IReadonlyMemoryMappedSection section)
    {
      myLifetime = lifetime;
      mySection = section ?? throw new ArgumentNullException(nameof(section));
    }

    protected abstract T ReadElement(IBlittableContentReader reader);

    private int ElementSize
    {
      get
      {
        if (myElementSize == 0)
        {
          var measure = new MeasuringReader();
          // The measuring reader returns zeros, so ReadElement must read the same values in the
          // same order whatever the data, or real elements won't match the measured size.
          ReadElement(measure);
          myElementSize = measure.Size;
        }

        return myElementSize;
      }
    }

    public long CurrentCount
    {
      get
      {
        CheckAlive();
        // Counts whole elements only: 50 bytes of 12-byte elements give 4, and the last 2 bytes
        // are not counted.
        return mySection.ContentLength / ElementSize;
      }
    }

    public T this[long index]
    {
      get
      {
        CheckAlive();
        // Only negative indexes are rejected here; with 12-byte elements, index 3 is read from
        // content offset 36.
        if (index < 0)
          throw new ArgumentOutOfRangeException(nameof(index));
        return ReadElement(mySection.CreateContentReader(index * ElementSize));
      }
    }

    public IStreamingSectionEnumerator<T> GetEnumerator() => new IndexableStreamingSectionEnumerator<T>(this);
    IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    private void CheckAlive()
    {
      if (!myLifetime.IsAlive)
        throw new ObjectDisposedException(GetType().Name);
    }

    /// <summary>
    /// Counts the bytes an element takes and gives zeros for its values.
    /// </summary>
    private sealed class MeasuringReader : IBlittableContentReader
    {
      public int Size { get; private set; }

      public byte ReadByte() => Take(1, (byte) 0);
      public int ReadInt32() => Take(4, 0);
      public uint ReadUInt32() => Take(4, 0u);
      public long ReadInt64() => Take(8, 0L);
      public ulong ReadUInt64() => Take(8, 0UL);
      public Guid ReadGuid() => Take(16, Guid.Empty);

      /// <summary>
      /// Adds the size and returns the zero value unchanged, for example 16 bytes for a Guid.
      /// </summary>
      private TValue Take<TValue>(int size, TValue value)
      {
        Size += size;
        return value;
      }
    }
  }

  /// <summary>
  /// Elements of varying size, read one after another from the start of the section's content.
  /// </summary>
  public abstract class EnumerableStreamingSection<T> : IEnumerable<T>
  {
    private readonly Lifetime myLifetime;
    private readonly IReadonlyMemoryMappedSection mySection;

    protected EnumerableStreamingSection(Lifetime lifetime, [NotNull] IReadonlyMemoryMappedSection section)
    {
      myLifetime = lifetime;
      mySection = section ?? throw new ArgumentNullException(nameof(section));
    }

    protected abstract T ReadElement(IStreamContentReader reader);

    public IStreamingSectionEnumerator<T> GetEnumerator() => new Enumerator(this);
    IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    private sealed class Enumerator : StreamingSectionEnumeratorBase<T>
    {
      private readonly EnumerableStreamingSection<T> mySection;
      private long myPosition;

      public Enumerator(EnumerableStreamingSection<T> section)
      {
        mySection = section;
      }

      public override bool TryGetNext(out T element)
      {
        if (!mySection.myLifetime.IsAlive)
          throw new ObjectDisposedException(mySection.GetType().Name);

        // ContentLength is read again on every call, not once at the start.
        if (myPosition >= mySection.mySection.ContentLength)
        {
          element = default(T);
          return false;
        }

        // A new reader for each element; the position it ends at after ReadElement is where the
        // next element starts.
        var reader = mySection.mySection.CreateContentReader(myPosition);
        element = mySection.ReadElement(reader);
        myPosition = reader.Position;
        return true;
      }

      /// <summary>
      /// Rewinds to the first element.
      /// </summary>
      public override void Reset() => myPosition = 0;
    }
  }
}
