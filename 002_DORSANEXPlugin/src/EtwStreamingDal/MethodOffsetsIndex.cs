/*
 * Links a method id to a long value named the last method offsets index. Nothing here interprets
 * that value.
 */
namespace DORSANEX.Plugin.EtwStreamingDal
{
  public class MethodOffsetsIndex
  {
    public MethodOffsetsIndex(ulong methodId, long lastMethodOffsetsIndex)
    {
      MethodId = methodId;
      LastMethodOffsetsIndex = lastMethodOffsetsIndex;
    }

    public ulong MethodId { get; }
    public long LastMethodOffsetsIndex { get; }
  }
}
