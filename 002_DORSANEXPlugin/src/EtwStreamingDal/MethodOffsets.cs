/*
 * Holds the IL offset array and the native offset array for one method id, storing both arrays as
 * passed.
 */
namespace DORSANEX.Plugin.EtwStreamingDal
{
  public class MethodOffsets
  {
    public MethodOffsets(ulong methodId, int[] ilOffsets, int[] nativeOffsets)
    {
      MethodId = methodId;
      IlOffsets = ilOffsets;
      NativeOffsets = nativeOffsets;
    }

    public ulong MethodId { get; }
    public int[] IlOffsets { get; }
    public int[] NativeOffsets { get; }
  }
}
