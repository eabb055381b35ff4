namespace JetBrains.Common.MemoryMappedStorage
{
  /// <summary>
  /// The layout of a storage in its file, from the storage's offset on: a header (magic, version), then
  /// blocks appended one after another. A block is its committed length (the payload length plus one,
  /// written last, so 0 marks a block still being written), its kind, the id of the section it belongs
  /// to, then the payload. Sections are numbered from 1 in the order they are created; 0 names the
  /// storage itself as parent. All numbers are little-endian.
  /// </summary>
  internal static class StorageFormat
  {
    public const int Magic = 0x534D4D4A; // "JMMS"
    public const int Version = 1;
    public const int HeaderSize = 8;
    public const int BlockHeaderSize = 12;

    /// <summary>
    /// Payload: the parent section id (0 for a top-level section) and the section type.
    /// </summary>
    public const int CreateSectionBlock = 1;

    /// <summary>
    /// Payload: the section header.
    /// </summary>
    public const int HeaderBlock = 2;

    /// <summary>
    /// Payload: content appended to the section; a block holds whole elements.
    /// </summary>
    public const int DataBlock = 3;
  }
}
