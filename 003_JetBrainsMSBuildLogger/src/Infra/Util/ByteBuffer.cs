/*
 * A native pointer plus a byte count; it owns nothing, so Data is valid only while its producer
 * keeps it.
 */
namespace JetBrains.MSBuild.Logger.Infra.Util
{
  internal struct ByteBuffer
  {
    internal unsafe byte* Data;
    internal uint Length;

    internal unsafe ByteBuffer(byte* data, uint length)
    {
      Data = data;
      Length = length;
    }

    public override string ToString() => $"{Length:N0} bytes";
  }
}
