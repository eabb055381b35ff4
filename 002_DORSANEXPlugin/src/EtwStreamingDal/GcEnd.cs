/*
 * Holds a collection's count and depth, but both properties are private, so only this class can
 * read them.
 */
namespace DORSANEX.Plugin.EtwStreamingDal
{
  public class GcEnd
  {
    public GcEnd(long count, long depth)
    {
      Depth = depth;
      Count = count;
    }

    private long Depth { get; }
    private long Count { get; }
  }
}
