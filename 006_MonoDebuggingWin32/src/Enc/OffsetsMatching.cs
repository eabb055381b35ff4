using System;
using Debugger.Common.EnC;

namespace Mono.Debugging.Win32.Enc
{
  public struct OffsetsAndSources
  {
    public OffsetsPair Offsets { get; }
    public PositionSpan Span { get; }

    public OffsetsAndSources(OffsetsPair offsets, PositionSpan span)
    {
      Offsets = offsets;
      Span = span;
    }
  }

  /// <summary>
  /// IL range [Offset, NextOffset], both ends included (see <see cref="CompareTo"/>); the
  /// constructor rejects ranges whose start exceeds the end.
  /// </summary>
  public struct OffsetsPair : IComparable<int>
  {
    public int Offset { get; }
    public int NextOffset { get; }
    public int Range => NextOffset - Offset;

    public OffsetsPair(int offset, int nextOffset)
    {
      if (offset > nextOffset)
        throw new ArgumentException($"{nameof(offset)}={offset} > {nameof(nextOffset)}={nextOffset}");
      
      Offset = offset;
      NextOffset = nextOffset;
    }

    /// <summary>
    /// Compares the range to a single offset: 0 when the offset falls inside, both ends included.
    /// </summary>
    public int CompareTo(int other)
    {
      if (Offset > other)
        return 1;
      if (NextOffset < other)
        return -1;
      return 0;
    }
  }
}
