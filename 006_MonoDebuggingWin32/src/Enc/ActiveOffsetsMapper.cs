/*
 * Maps an IL offset inside the baseline range of an active statement to the matching offset in the
 * new method version, and reports whether the frame is a leaf. The constructor sets the baseline
 * range and the new offsets and sources. Update replaces the new side, and SetIsNonLeaf clears the
 * leaf flag for later remapping.
 */
using System;
using Debugger.Common.EnC;

namespace Mono.Debugging.Win32.Enc
{
  public sealed class ActiveOffsetsMapper
  {
    private OffsetsAndSources myNewOffsetsAndSources;
    private bool myIsLeaf;
    public OffsetsPair BaseLineOffsets { get; }


    public PositionSpan Span => myNewOffsetsAndSources.Span;

    public RemappingData GetNewRemappingData(int oldOffset)
    {
      // Offsets outside Offset..NextOffset throw; both ends, including NextOffset itself, are
      // accepted.
      if ((BaseLineOffsets.Offset > oldOffset) || (BaseLineOffsets.NextOffset < oldOffset))
        throw new ArgumentOutOfRangeException($"{nameof(oldOffset)}={oldOffset}, but baseLineOffsets: {this}");

      var isLeaf = myIsLeaf;
      if (oldOffset == BaseLineOffsets.Offset)
      {
        // At the range start, a leaf frame maps to the new start, while a non-leaf frame maps to
        // NextOffset - 1 of the new range.
        if (isLeaf)
          return new RemappingData(myNewOffsetsAndSources.Offsets.Offset, true);

        return new RemappingData(myNewOffsetsAndSources.Offsets.NextOffset - 1, false);
      }

      // Inside the range, equal Range values keep the relative position: baseline 10..20 and new
      // 30..40 map offset 14 to 30 + 4 = 34. If the ranges differ, the new NextOffset is returned
      // instead.
      var newOffset = RangesAreEquals()
        ? myNewOffsetsAndSources.Offsets.Offset + (oldOffset - BaseLineOffsets.Offset)
        : myNewOffsetsAndSources.Offsets.NextOffset;
      return new RemappingData(newOffset, isLeaf);
    }

    public void SetIsNonLeaf()
    {
      myIsLeaf = false;
    }

    private bool RangesAreEquals()
    {
      return BaseLineOffsets.Range == myNewOffsetsAndSources.Offsets.Range;
    }

    public override string ToString()
    {
      return $"BaseLineOffset={BaseLineOffsets.Offset}, BaseLineNextOffset={BaseLineOffsets.NextOffset}, {nameof(Span)}={Span}";
    }

    public ActiveOffsetsMapper(bool isLeaf, OffsetsPair baseLineOffsets, OffsetsAndSources newOffsetsAndSources)
    {
      myIsLeaf = isLeaf;
      BaseLineOffsets = baseLineOffsets;
      myNewOffsetsAndSources = newOffsetsAndSources;
    }

    public void Update(OffsetsAndSources newIlOffset)
    {
      myNewOffsetsAndSources = newIlOffset;
    }
  }
}
