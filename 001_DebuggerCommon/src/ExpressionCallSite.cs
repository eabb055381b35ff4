/*
 * Immutable value that pins a call inside an expression to a start and end offset, with an
 * optional metadata name and expression text. Equality compares all four members, using ordinal
 * string comparison through string.Equals. The hash folds the members in the same order, with a
 * null string contributing 0, so equal values hash alike. The default value is exposed as Empty
 * and has zero offsets and null strings, so any site built from zeros and nulls also reports
 * IsEmpty.
 */
using System;
using JetBrains.Annotations;

namespace Debugger.Common
{
  public struct ExpressionCallSite : IEquatable<ExpressionCallSite>
  {
    public static ExpressionCallSite Empty { get; } = new ExpressionCallSite();

    public int StartOffset { get; }
    public int EndOffset { get; }
    [CanBeNull] public string MetadataName { get; }
    [CanBeNull] public string ExpressionText { get; }
    
    public bool IsEmpty => Equals(Empty, this);

    public ExpressionCallSite(int startOffset, int endOffset, [CanBeNull] string metadataName, [CanBeNull] string expressionText)
    {
      StartOffset = startOffset;
      EndOffset = endOffset;
      MetadataName = metadataName;
      ExpressionText = expressionText;
    }

    public bool Equals(ExpressionCallSite other)
    {
      return StartOffset == other.StartOffset && EndOffset == other.EndOffset && string.Equals(MetadataName, other.MetadataName) && string.Equals(ExpressionText, other.ExpressionText);
    }

    public override bool Equals(object obj)
    {
      return obj is ExpressionCallSite && Equals((ExpressionCallSite) obj);
    }

    /// <summary>
    /// Unchecked arithmetic lets the multiply by 397 wrap on overflow instead of throwing.
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        var hashCode = StartOffset;
        hashCode = (hashCode * 397) ^ EndOffset;
        hashCode = (hashCode * 397) ^ (MetadataName != null ? MetadataName.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ (ExpressionText != null ? ExpressionText.GetHashCode() : 0);
        return hashCode;
      }
    }
  }
}
