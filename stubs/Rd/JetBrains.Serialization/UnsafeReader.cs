// Stand-in for the maker's serialization library (JetBrains.Serialization.UnsafeReader): reads back, in the
// same order, what UnsafeWriter wrote.
using System;
using System.IO;

namespace JetBrains.Serialization
{
  public sealed class UnsafeReader
  {
    private readonly byte[] myData;
    private readonly int myEnd;
    private int myPosition;

    public UnsafeReader(byte[] data) : this(data, 0, data.Length)
    {
    }

    public UnsafeReader(byte[] data, int offset, int count)
    {
      myData = data;
      myPosition = offset;
      myEnd = offset + count;
    }

    public int Position => myPosition;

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
    public bool ReadBoolean() => ReadBool();
    public byte ReadByte() => (byte) Take(1);
    public sbyte ReadSByte() => (sbyte) Take(1);
    public char ReadChar() => (char) Take(2);
    public short ReadShort() => (short) Take(2);
    public short ReadInt16() => ReadShort();
    public ushort ReadUShort() => (ushort) Take(2);
    public ushort ReadUInt16() => ReadUShort();
    public int ReadInt() => (int) Take(4);
    public int ReadInt32() => ReadInt();
    public uint ReadUInt() => (uint) Take(4);
    public uint ReadUInt32() => ReadUInt();
    public long ReadLong() => (long) Take(8);
    public long ReadInt64() => ReadLong();
    public ulong ReadULong() => Take(8);
    public ulong ReadUInt64() => ReadULong();
    public float ReadFloat() => BitConverter.ToSingle(BitConverter.GetBytes(ReadInt()), 0);
    public double ReadDouble() => BitConverter.Int64BitsToDouble(ReadLong());
    public DateTime ReadDateTime() => DateTime.FromBinary(ReadLong());
    public TimeSpan ReadTimeSpan() => TimeSpan.FromTicks(ReadLong());
    public Guid ReadGuid() => new Guid(ReadByteArray());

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
