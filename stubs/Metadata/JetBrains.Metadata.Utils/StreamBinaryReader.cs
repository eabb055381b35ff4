// Stand-in for the maker's metadata library (JetBrains.Metadata.Utils): a little-endian reader over a stream.
using System.IO;

namespace JetBrains.Metadata.Utils
{
  public interface IBinaryReader
  {
    long Position { get; set; }
    long Length { get; }
    byte ReadByte();
    int ReadInt32();
    byte[] ReadBytes(int count);
  }

  public class StreamBinaryReader : IBinaryReader
  {
    private readonly BinaryReader myReader;

    public StreamBinaryReader(Stream stream)
    {
      myReader = new BinaryReader(stream);
    }

    public long Position
    {
      get => myReader.BaseStream.Position;
      set => myReader.BaseStream.Position = value;
    }

    public long Length => myReader.BaseStream.Length;
    public byte ReadByte() => myReader.ReadByte();
    public int ReadInt32() => myReader.ReadInt32();
    public byte[] ReadBytes(int count) => myReader.ReadBytes(count);
  }
}
