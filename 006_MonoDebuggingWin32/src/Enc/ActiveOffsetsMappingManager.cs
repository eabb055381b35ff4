/*
 * Holds the offset mappers of one active method, sorted by each mapper's baseline start offset.
 * Each query finds the mapper whose baseline range covers an old offset and hands the remapping,
 * span or leaf change to it. An offset that no mapper covers gives false with default output, or
 * no action.
 */
using System.Collections.Generic;
using System.Linq;
using Debugger.Common.EnC;
using JetBrains.Util;


namespace Mono.Debugging.Win32.Enc
{
  public sealed class ActiveOffsetsMappingManager
  {
    /// <summary>
    /// The ascending key order is what lets the binary search and LastOrDefault in Update find the
    /// right mapper.
    /// </summary>
    private readonly SortedList<int, ActiveOffsetsMapper> myValues = new SortedList<int, ActiveOffsetsMapper>();

    public bool TryGetNewRemappingData(int oldOffset, out RemappingData remappingData)
    {
      var remappingValue = TryGetActiveFrameValue(oldOffset);
      if (remappingValue is null)
      {
        remappingData = default;
        return false;
      }

      remappingData = remappingValue.GetNewRemappingData(oldOffset);
      return true;
    }

    public void TrySetIsNonLeaf(int oldOffset)
    {
      var remappingValue = TryGetActiveFrameValue(oldOffset);
      remappingValue?.SetIsNonLeaf();
    }

    public bool TryGetNewPositionSpan(int oldOffset, out PositionSpan span)
    {
      var remappingValue = TryGetActiveFrameValue(oldOffset);
      if (remappingValue is null)
      {
        span = default;
        return false;
      }

      span = remappingValue.Span;
      return true;
    }

    public void Add(ActiveOffsetsMapper newValue)
    {
      // Indexer assignment means a second mapper with the same start offset replaces the first
      // instead of throwing.
      myValues[newValue.BaseLineOffsets.Offset] = newValue;
    }

    public void Update(int oldOffset, OffsetsAndSources newOffsets)
    {
      // Only the nearest mapper that starts at or before oldOffset receives the new offsets.
      var update = myValues.LastOrDefault(x => x.Key <= oldOffset);
      update.Value?.Update(newOffsets);
    }

    private ActiveOffsetsMapper TryGetActiveFrameValue(int oldOffset)
    {
      // The search compares each mapper's baseline pair to the offset with CompareTo; a negative
      // result is treated as no covering mapper.
      var bestIndex =
        myValues.Values.BinarySearch<ActiveOffsetsMapper>(
          value => value.BaseLineOffsets.CompareTo(oldOffset));
      if (bestIndex < 0)
        return null;

      return myValues.Values[bestIndex];
    }
  }
}
