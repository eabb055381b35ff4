/*
 * Immutable line and column span given by a start position and an end position. Equality is
 * member-wise over the four ints. The hash folds them with multiplier 397 in unchecked arithmetic.
 * IsEmpty compares against the default value, so a span whose four coordinates are all zero also
 * counts as empty.
 */
using System;

namespace Debugger.Common
{
  public struct ExpressionRange : IEquatable<ExpressionRange>
  {
    public static ExpressionRange Empty { get; } = new ExpressionRange();

    public int StartLine { get; }
    public int StartColumn { get; }
    public int EndLine { get; }
    public int EndColumn { get; }
    
    public bool IsEmpty => Equals(this, Empty);

    public ExpressionRange(int startLine, int startColumn, int endLine, int endColumn)
    {
      StartLine = startLine;
      StartColumn = startColumn;
      EndLine = endLine;
      EndColumn = endColumn;
    }

    public bool Equals(ExpressionRange other)
    {
      return StartLine == other.StartLine && StartColumn == other.StartColumn && EndLine == other.EndLine && EndColumn == other.EndColumn;
    }

    public override bool Equals(object obj)
    {
      return obj is ExpressionRange && Equals((ExpressionRange) obj);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // Example: (1,2,3,4) gives 397^2=399, then 399*397^3=158400, then 158400*397^4=62884804.
        var hashCode = StartLine;
        hashCode = (hashCode * 397) ^ StartColumn;
        hashCode = (hashCode * 397) ^ EndLine;
        hashCode = (hashCode * 397) ^ EndColumn;
        return hashCode;
      }
    }
  }
}
