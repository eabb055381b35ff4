/*
 * Carries the timestamp and the kind of one streamed event, both read-only.
 */
namespace DORSANEX.Plugin.EtwStreamingDal
{
  public class Event
  {
    public Event(ulong timestamp, EventType type)
    {
      Timestamp = timestamp;
      Type = type;
    }

    public ulong Timestamp { get; }
    public EventType Type { get; }
  }
}
