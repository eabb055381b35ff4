/*
 * An immutable record of one sampled GC allocation: amount, kind, allocated type id and name, heap
 * index and address, all fixed at construction.
 */
using System;

namespace DORSANEX.Plugin.EtwStreamingDal
{
  // based on https://docs.microsoft.com/en-us/dotnet/framework/performance/garbage-collection-etw-events
  public class AllocationTick
  {
    public AllocationTick(
      long allocationAmount,
      uint allocationKind,
      ulong typeID,
      string typeName,
      long heapIndex,
      ulong address)
    {
      AllocationAmount = allocationAmount;
      AllocationKind = allocationKind;
      TypeID = typeID;
      TypeName = typeName;
      HeapIndex = heapIndex;
      Address = address;
    }

    public long AllocationAmount { get; }

    public uint AllocationKind { get; }

    public ulong TypeID { get; }

    public string TypeName { get; }

    public long HeapIndex { get; }

    public ulong Address { get; }

    /// <summary>
    /// AllocationKind values: 0 means the small object heap and 1 means the large object heap.
    /// </summary>
    public static UInt32 SohAllocationKind = 0;
    public static UInt32 LohAllocationKind = 1;
  }
}
