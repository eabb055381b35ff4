// Stand-in for the maker's serialization library (JetBrains.Serialization.UnsafeWriter): appends values to a
// growing byte buffer, little-endian; a string is its length in UTF-16 units (-1 for null) and the units.
using System;

namespace JetBrains.Serialization
{
  /// <summary>
  /// This stub is made with new and grows a managed array; the library's writer is per-thread,
  /// reached through a cookie, and writes unmanaged memory.
  /// </summary>
  public sealed class UnsafeWriter
  {
    private byte[] myData = new byte[256];
    private int myCount;

    public byte[] ToArray()
    {
      var result = new byte[myCount];
      Buffer.BlockCopy(myData, 0, result, 0, myCount);
      return result;
    }

    private void Put(ulong bits, int size)
    {
      if (myCount + size > myData.Length)
        Array.Resize(ref myData, Math.Max(myData.Length * 2, myCount + size));
      for (var i = 0; i < size; i++)
        myData[myCount++] = (byte) (bits >> (8 * i));
    }

    public void Write(bool value) => Put(value ? 1UL : 0UL, 1);
    public void Write(byte value) => Put(value, 1);
    public void Write(char value) => Put(value, 2);
    public void Write(int value) => Put((uint) value, 4);
    public void Write(long value) => Put((ulong) value, 8);
    public void Write(DateTime value) => Write(value.ToBinary());

    public void Write(string value)
    {
      if (value == null)
      {
        Write(-1);
        return;
      }
      Write(value.Length);
      foreach (var c in value)
        Write(c);
    }

    public void Write(byte[] value)
    {
      if (value == null)
      {
        Write(-1);
        return;
      }
      Write(value.Length);
      foreach (var b in value)
        Write(b);
    }
  }
}
