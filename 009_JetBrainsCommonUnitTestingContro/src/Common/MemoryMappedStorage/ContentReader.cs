/*
 * Reads binary values in sequence through a read callback that fills a buffer from a given
 * position. One constructor takes any callback; the other wraps a byte array and throws at its
 * end. Each read advances Position by the bytes consumed. Numbers are decoded with BitConverter's
 * byte order.
 */
using System;
using System.Text;
using JetBrains.Common.Util.MemoryMappedStorage;

namespace JetBrains.Common.MemoryMappedStorage
{
  /// <summary>
  /// Reads little-endian values from a position that moves on with every read.
  /// </summary>
  internal sealed class ContentReader : IStreamContentReader
  {
    private readonly Action<long, byte[], int> myRead;
    private readonly byte[] myBuffer = new byte[16];

    public ContentReader(Action<long, byte[], int> read, long position)
    {
      myRead = read;
      Position = position;
    }

    public ContentReader(byte[] content) : this((position, buffer, count) =>
    {
      if (position + count > content.Length)
        throw new System.IO.EndOfStreamException($"Header has {content.Length} bytes, {position + count} are read");
      Array.Copy(content, position, buffer, 0, count);
    }, 0)
    {
    }

    public long Position { get; private set; }

    private byte[] Read(int count)
    {
      // Reads of up to 16 bytes reuse one buffer, so the returned array is overwritten by the next
      // read. Longer reads get a fresh array.
      var buffer = count <= myBuffer.Length ? myBuffer : new byte[count];
      myRead(Position, buffer, count);
      Position += count;
      return buffer;
    }

    public byte ReadByte() => Read(1)[0];
    public int ReadInt32() => BitConverter.ToInt32(Read(4), 0);
    public uint ReadUInt32() => BitConverter.ToUInt32(Read(4), 0);
    public long ReadInt64() => BitConverter.ToInt64(Read(8), 0);
    public ulong ReadUInt64() => BitConverter.ToUInt64(Read(8), 0);

    public Guid ReadGuid()
    {
      var bytes = new byte[16];
      // The Guid's bytes are copied out first, because the returned buffer is the shared one.
      Array.Copy(Read(16), bytes, 16);
      return new Guid(bytes);
    }

    public string ReadUtf16String()
    {
      var length = ReadInt32();
      if (length < 0)
        throw new System.IO.InvalidDataException($"Negative string length {length} at {Position - 4}");
      // The length is a count of UTF-16 code units, two bytes each. For example, a length of 3
      // reads 6 bytes, and the error position points back at the length field.
      return Encoding.Unicode.GetString(Read(length * 2), 0, length * 2);
    }
  }
}
