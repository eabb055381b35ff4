using System;
using JetBrains.Common.Util.MemoryMappedStorage;
using JetBrains.Lifetimes;

namespace JetBrains.Common.MemoryMappedStorage
{
  /// <summary>
  /// The reading side of a storage that may still be written to: enumerators and section lengths
  /// pick up what has been committed since they were last asked.
  /// </summary>
  public interface IReadonlyMemoryMappedStorage
  {
    IReadonlySectionsEnumerator LoadSections(Lifetime lifetime);
  }

  /// <summary>
  /// Enumerates sections in the order they were created. MoveNext returns false when no further
  /// section has been committed yet, and true again once one is.
  /// </summary>
  public interface IReadonlySectionsEnumerator
  {
    bool MoveNext();

    IReadonlySectionInfo Current { get; }
  }

  public interface IReadonlySectionInfo
  {
    int Type { get; }

    IReadonlyMemoryMappedSection CreateSection(Lifetime lifetime);
  }

  public interface IReadonlyMemoryMappedSection
  {
    int Type { get; }

    IReadonlySectionsEnumerator LoadSections(Lifetime lifetime);

    /// <summary>
    /// Null while the header is not written.
    /// </summary>
    T TryReadHeader<T>(Func<IBlittableContentReader, T> read) where T : class;

    /// <summary>
    /// Throws when the header is not written.
    /// </summary>
    T ReadHeader<T>(Func<IBlittableContentReader, T> read);

    /// <summary>
    /// Bytes of content committed so far.
    /// </summary>
    long ContentLength { get; }

    /// <summary>
    /// A reader of the content from the position on; reading past the committed content throws.
    /// </summary>
    IStreamContentReader CreateContentReader(long position);
  }
}
