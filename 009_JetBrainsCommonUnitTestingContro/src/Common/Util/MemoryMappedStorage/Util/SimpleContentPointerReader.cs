/*
 * Reads an unsigned pointer whose width is the section header's first byte, fetched on first Read
 * and cached; a 4-byte value is widened to ulong.
 */
using System.IO;
using JetBrains.Common.MemoryMappedStorage;

namespace JetBrains.Common.Util.MemoryMappedStorage.Util
{
  /// <summary>
  /// Reads pointer-sized values; the size, 4 or 8 bytes, is the first byte of the section's header.
  /// </summary>
  public class SimpleContentPointerReader
  {
    private readonly IReadonlyMemoryMappedSection mySection;
    /// <summary>
    /// Zero means not yet read, so a zero header byte is fetched again on each Read.
    /// </summary>
    private byte myPointerSize;

    public SimpleContentPointerReader(IReadonlyMemoryMappedSection section)
    {
      mySection = section;
    }

    public ulong Read(IBlittableContentReader reader)
    {
      if (myPointerSize == 0)
        myPointerSize = mySection.ReadHeader(r => r.ReadByte());

      switch (myPointerSize)
      {
        case 4:
          return reader.ReadUInt32();
        case 8:
          return reader.ReadUInt64();
        // Any other width stays cached, so every Read throws.
        default:
          throw new InvalidDataException($"Pointer size {myPointerSize} in the section header");
      }
    }
  }
}
