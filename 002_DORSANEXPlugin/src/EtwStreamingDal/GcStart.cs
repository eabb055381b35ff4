/*
 * Describes the start of a collection: its running count, its depth, its reason and type codes,
 * and a client sequence number, all read-only.
 */
namespace DORSANEX.Plugin.EtwStreamingDal
{
  public class GcStart
  {
    public GcStart(long count, long depth, uint reason, uint type, ulong clientSequenceNumber)
    {
      Count = count;
      Depth = depth;
      Reason = reason;
      Type = type;
      ClientSequenceNumber = clientSequenceNumber;
    }

    public long Count { get; }

    public long Depth { get; }

    public uint Reason { get; }

    public uint Type { get; }

    public ulong ClientSequenceNumber { get; }
  }
}
