/*
 * A snapshot of heap statistics after a collection: the size and promoted bytes for each of four
 * generations, the finalization-promoted bytes and count, and the pinned object, sink block and GC
 * handle counts. No value changes after construction.
 */
namespace DORSANEX.Plugin.EtwStreamingDal
{
  public class GcHeapStats
  {
    /// <summary>
    /// The arguments alternate size and promoted size for generations 0 to 3. Because every one of
    /// them is a ulong, a misordered call compiles and silently swaps the values.
    /// </summary>
    public GcHeapStats(ulong generationSize0,
      ulong totalPromotedSize0,
      ulong generationSize1,
      ulong totalPromotedSize1,
      ulong generationSize2,
      ulong totalPromotedSize2,
      ulong generationSize3,
      ulong totalPromotedSize3,
      ulong finalizationPromotedSize,
      ulong finalizationPromotedCount,
      uint pinnedObjectCount,
      uint sinkBlockCount,
      uint gcHandleCount)
    {
      GenerationSize0 = generationSize0;
      TotalPromotedSize0 = totalPromotedSize0;
      GenerationSize1 = generationSize1;
      TotalPromotedSize1 = totalPromotedSize1;
      GenerationSize2 = generationSize2;
      TotalPromotedSize2 = totalPromotedSize2;
      GenerationSize3 = generationSize3;
      TotalPromotedSize3 = totalPromotedSize3;
      FinalizationPromotedSize = finalizationPromotedSize;
      FinalizationPromotedCount = finalizationPromotedCount;
      PinnedObjectCount = pinnedObjectCount;
      SinkBlockCount = sinkBlockCount;
      GcHandleCount = gcHandleCount;
    }

    public ulong GenerationSize0 { get; }
    public ulong TotalPromotedSize0 { get; }
    public ulong GenerationSize1 { get; }
    public ulong TotalPromotedSize1 { get; }
    public ulong GenerationSize2 { get; }
    public ulong TotalPromotedSize2 { get; }
    /// <summary>
    /// In the runtime's GC event numbering, generation 3 is the large object heap.
    /// </summary>
    public ulong GenerationSize3 { get; }
    public ulong TotalPromotedSize3 { get; }
    /// <summary>
    /// The finalization values describe objects kept alive for finalization, given both as bytes
    /// and as a count.
    /// </summary>
    public ulong FinalizationPromotedSize { get; }
    public ulong FinalizationPromotedCount { get; }
    public uint PinnedObjectCount { get; }
    public uint SinkBlockCount { get; }
    public uint GcHandleCount { get; }
  }
}
