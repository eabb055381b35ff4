// Stand-in for the maker's metadata library (JetBrains.Metadata.Utils.UnmanagedBlock, UnmanagedBlob): a block of bytes
// (here managed memory) and a readable view over it.
using System;

namespace JetBrains.Metadata.Utils
{
  public sealed class UnmanagedBlock
  {
    private UnmanagedBlock(byte[] bytes)
    {
      Bytes = bytes;
    }

    public byte[] Bytes { get; }
    public int Length => Bytes.Length;

    /// <summary>The block holds the array itself, not a copy.</summary>
    public static UnmanagedBlock FromArray(byte[] bytes) => new UnmanagedBlock(bytes ?? throw new ArgumentNullException(nameof(bytes)));
  }

  public sealed class UnmanagedBlob
  {
    public UnmanagedBlob(UnmanagedBlock block)
    {
      Block = block;
    }

    public UnmanagedBlock Block { get; }
    public int Length => Block.Length;

    public byte this[int offset] => Block.Bytes[offset];

    public byte[] ToArray() => (byte[]) Block.Bytes.Clone();
  }
}
