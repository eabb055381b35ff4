/*
 * Records, for each method version, how the IL offsets of active statements map to new offset
 * ranges and source spans after an edit. Update derives the new range from the sequence point of
 * the delta's new span and stores it under the old instruction's version. The lookup methods take
 * a version plus an IL offset and fall back to false or default when that version has no entry.
 */
using System.Collections.Generic;
using System.Linq;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.Utils;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace Mono.Debugging.Win32.Enc
{
  internal sealed class ActiveMethodRemappingManager
  {
    /// <summary>
    /// Keyed by the old method version number taken from the delta's instruction id.
    /// </summary>
    private readonly Dictionary<int, ActiveOffsetsMappingManager> myMap;

    private static readonly ILogger ourLogger = Logger.GetLogger<ActiveMethodRemappingManager>();

    public ActiveMethodRemappingManager()
    {
      myMap = new Dictionary<int, ActiveOffsetsMappingManager>();
    }

    public bool TryGetNewRemappingData(int version, int ilOffset, out RemappingData remappingData)
    {
      if (myMap.TryGetValue(version, out var offsets))
        return offsets.TryGetNewRemappingData(ilOffset, out remappingData);

      remappingData = default;
      return false;
    }

    public void TrySetIsNonLeaf(int version, int ilOffset)
    {
      if (myMap.TryGetValue(version, out var offsets))
        offsets.TrySetIsNonLeaf(ilOffset);
    }


    public bool TryGetNewPositionSpan(int version, int offset, out Debugger.Common.EnC.PositionSpan span)
    {
      if (myMap.TryGetValue(version, out var offsets))
        return offsets.TryGetNewPositionSpan(offset, out span);

      span = default;
      return false;
    }

    public bool Update(Debugger.Common.EnC.ActiveStatementDelta delta, IManagedSymbolMethod method)
    {
      var oldInstructionId = delta.OldInstructionId;
      var newSpan = delta.NewSpan;
      // A delta whose new span has no sequence point is logged and rejected without touching the
      // map.
      var sequencePoint = method.GetSequencePoint(newSpan, false);
      if (sequencePoint == null)
      {
        ourLogger.Error($"Not found sequence point for span: {newSpan}.");
        return false;
      }

      var nextSequencePoint = GetNextSequencePoint(method, sequencePoint);
      var offsets = CalcNewOffsets(sequencePoint, nextSequencePoint);
      var offsetsMatch = new OffsetsAndSources(offsets, delta.NewSpan);
      var offsetsManager = myMap.GetOrCreateValue(oldInstructionId.Method.Version,
        _ => new ActiveOffsetsMappingManager());
      // When the method is not up to date, the existing entry at the old IL offset is updated.
      // Otherwise a new mapper is added for the old range [IlOffset, NextIlOffset], with the
      // leaf-frame flag kept.
      if (!delta.Flags.IsMethodUpToDate())
      {
        offsetsManager.Update(oldInstructionId.IlOffset, offsetsMatch);
        return true;
      }

      var oldRange = new OffsetsPair(oldInstructionId.IlOffset, oldInstructionId.NextIlOffset);
      var oldMatch = new ActiveOffsetsMapper(delta.Flags.IsLeafFrame(), oldRange, offsetsMatch);
      offsetsManager.Add(oldMatch);
      return true;

      OffsetsPair CalcNewOffsets(IManagedSequencePoint managedSequencePoint,
        IManagedSequencePoint nextManagedSequencePoint)
      {
        // Example: a sequence point at 10 with the next one at 18 gives [10,18]. With
        // PartiallyExecuted set, it gives [17,18], the last offset before the next point.
        if ((delta.Flags & Debugger.Common.EnC.ActiveStatementFlags.PartiallyExecuted) == 0)
          return new OffsetsPair(managedSequencePoint.Offset, nextManagedSequencePoint.Offset);

        return new OffsetsPair(nextManagedSequencePoint.Offset - 1, nextManagedSequencePoint.Offset);
      }
    }

    public void RemoveAtVersion(int version, bool removeSmaller)
    {
      // ToArray snapshots the keys so they can be removed while the loop runs. Example: with keys
      // 1, 2 and 3, version 2 and removeSmaller true, keys 1 and 2 are removed.
      foreach (var removeVersion in myMap.Keys
        .Where(x => x == version || removeSmaller && x < version).ToArray())
      {
        myMap.Remove(removeVersion);
      }
    }

    private static IManagedSequencePoint GetNextSequencePoint(IManagedSymbolMethod method,
      IManagedSequencePoint newSequencePoint)
    {
      // Takes the first point in list order with a larger offset. For the last point it falls back
      // to the point itself, which makes a zero-length range.
      return method.SequencePoints.FirstOrDefault(x => x.Offset > newSequencePoint.Offset) ??
             newSequencePoint;
    }
  }
}
