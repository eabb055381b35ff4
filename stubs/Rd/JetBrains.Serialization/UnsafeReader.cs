// Stand-in for the maker's serialization library (JetBrains.Serialization.UnsafeReader): reads back, in the
// same order, what UnsafeWriter wrote.
using System;
using System.IO;

namespace JetBrains.Serialization
{
  /// <summary>
  /// This stub reads a managed byte array byte by byte, with a bounds check; the library's reader
  /// reads through an unsafe pointer instead.
  /// </summary>
  public sealed class UnsafeReader
  {
    private readonly byte[] myData;
    private readonly int myEnd;
    private int myPosition;

    public UnsafeReader(byte[] data, int offset, int count)
    {
      myData = data;
      myPosition = offset;
      myEnd = offset + count;
    }

    private ulong Take(int size)
    {
      if (myPosition + size > myEnd)
        throw new EndOfStreamException($"Can't read {size} bytes at {myPosition}, the message ends at {myEnd}");
      ulong bits = 0;
      for (var i = 0; i < size; i++)
        bits |= (ulong) myData[myPosition++] << (8 * i);
      return bits;
    }

    public bool ReadBool() => Take(1) != 0;
    public byte ReadByte() => (byte) Take(1);
    public char ReadChar() => (char) Take(2);
    public int ReadInt() => (int) Take(4);
    public long ReadLong() => (long) Take(8);
    public DateTime ReadDateTime() => DateTime.FromBinary(ReadLong());

    public string ReadString()
    {
      var length = ReadInt();
      if (length < 0) return null;
      var chars = new char[length];
      for (var i = 0; i < length; i++)
        chars[i] = ReadChar();
      return new string(chars);
    }

    public byte[] ReadByteArray()
    {
      var length = ReadInt();
      if (length < 0) return null;
      var result = new byte[length];
      for (var i = 0; i < length; i++)
        result[i] = ReadByte();
      return result;
    }
  }
}
