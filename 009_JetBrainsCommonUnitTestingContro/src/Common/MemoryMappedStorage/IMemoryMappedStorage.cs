using System;
using System.IO;
using JetBrains.Lifetimes;

namespace JetBrains.Common.MemoryMappedStorage
{
  /// <summary>
  /// The writing side of a storage: sections are created and filled by appending blocks, which
  /// readers of the same file see as soon as each block is committed.
  /// </summary>
  public interface IMemoryMappedStorage
  {
    /// <summary>
    /// Creates a section of the given type in the section with the given id, or at the top level for
    /// parent id 0.
    /// </summary>
    IMemoryMappedSection CreateSection(Lifetime lifetime, int type, int parentSectionId);

    /// <summary>
    /// The top-level section at the index, in the order the sections were created.
    /// </summary>
    IMemoryMappedSection GetTopLevelSection(Lifetime lifetime, int index);
  }

  public interface IMemoryMappedSection
  {
    int Id { get; }

    IMemoryMappedSection CreateSection(Lifetime lifetime, int type);

    void WriteHeader(Action<BinaryWriter> write);

    /// <summary>
    /// Appends what the action writes as one block, so it must write whole elements.
    /// </summary>
    void Append(Action<BinaryWriter> write);
  }

  public static class ContentWriterEx
  {
    /// <summary>
    /// The counterpart of <c>ReadUtf16String</c>: the length in characters, then UTF-16 code units.
    /// </summary>
    public static void WriteUtf16String(this BinaryWriter writer, string value)
    {
      writer.Write(value.Length);
      writer.Write(System.Text.Encoding.Unicode.GetBytes(value));
    }

    public static void WriteGuid(this BinaryWriter writer, Guid value) => writer.Write(value.ToByteArray());
  }
}
