using System;

namespace JetBrains.Common.Util.MemoryMappedStorage
{
  /// <summary>
  /// Reads fixed-size values, so every element read through it has the same size.
  /// </summary>
  public interface IBlittableContentReader
  {
    byte ReadByte();
    int ReadInt32();
    uint ReadUInt32();
    long ReadInt64();
    ulong ReadUInt64();
    Guid ReadGuid();
  }

  /// <summary>
  /// Reads values of any size in sequence; the position after a read is where the next value starts.
  /// </summary>
  public interface IStreamContentReader : IBlittableContentReader
  {
    long Position { get; }

    /// <summary>
    /// The length in characters as a 32-bit value, then UTF-16 code units.
    /// </summary>
    string ReadUtf16String();
  }
}
