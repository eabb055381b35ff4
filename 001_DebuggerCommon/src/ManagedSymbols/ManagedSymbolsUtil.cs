/*
 * Extension helpers that relate source positions, IL offsets and sequence points in managed debug
 * symbols. Position tests rest on GetRelativePositionOfPoint, which classifies a line and column
 * against one sequence point, and IsInside, IsBefore and the span and breakpoint lookups build on
 * it. Offset lookups walk a method's sequence point list in order, treating it as sorted by IL
 * offset, and can swap a hidden point for the nearest visible one. Document helpers compare
 * documents by origin URL or resolved path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Util;
using Debugger.Common.Utils;

namespace Debugger.Common.ManagedSymbols
{
  public static class ManagedSymbolsUtil
  {
    [Pure]
    public static RelativePosition GetRelativePositionOfPoint([NotNull] this IManagedSequencePoint sp, [NotNull] IManagedSymbolUrl fileUrl, int line, int column)
    {
      // Points in another document and hidden points are never classified, so callers skip them.
      if (!sp.Document.Url.Match(fileUrl) || sp.IsHidden) return RelativePosition.Unknown;
      if (line < sp.StartLine || (line == sp.StartLine && column < sp.StartColumn)) return RelativePosition.Before;
      // The end column is exclusive: for a point ending at 10:12 and starting at 10:5, (10,4) is
      // Before, (10,11) Inside and (10,12) After.
      if (line <= sp.EndLineOrStartLineIfInvalid() && (line != sp.EndLineOrStartLineIfInvalid() || column < sp.EndColumnOrMaxValue())) return RelativePosition.Inside;
      return RelativePosition.After;
    }

    [Pure]
    public static bool IsInside([NotNull] this IManagedSequencePoint sp, [NotNull] IManagedSymbolUrl fileUrl, int line, int column)
    {
      return sp.GetRelativePositionOfPoint(fileUrl, line, column) == RelativePosition.Inside;
    }

    [Pure]
    public static bool IsInside([NotNull] this IManagedSymbolMethod method, int line)
    {
      var sps = method.GetNonHiddenSequencePoints().ToArray();
      // The two tests may be met by different points, so a line lying in a gap between statements
      // of the method still counts as inside.
      return sps.Any(y => y.StartLine <= line) && sps.Any(y => y.EndLineOrStartLineIfInvalid() >= line);
    }

    [Pure]
    public static bool IsBefore([NotNull] this IManagedSequencePoint thisSp, [NotNull] IManagedSequencePoint otherSp)
    {
      return otherSp.GetRelativePositionOfPoint(thisSp.Document.Url, thisSp.StartLine, thisSp.StartColumn) == RelativePosition.Before;
    }

    [Pure]
    public static bool LocationEquals([NotNull] this IManagedSequencePoint sp, [NotNull] IManagedSequencePoint other)
    {
      return sp.StartLine == other.StartLine && sp.EndLine == other.EndLine && sp.StartColumn == other.StartColumn && sp.EndColumn == other.EndColumn;
    }

    [Pure]
    public static int FindClosestLine([NotNull] this System.Collections.Generic.IEnumerable<IManagedSymbolMethod> methods, int line)
    {
      var closestLine = 0;
      var minDist = int.MaxValue;
      IManagedSymbolMethod mnClosest = null;
      foreach (var method in methods.Where(x => x.IsInside(line)))
        foreach (var sp in method.GetNonHiddenSequencePoints())
        {
          var currDist = Math.Abs(sp.StartLine - line);
          if (currDist >= minDist) continue;
          minDist = currDist;
          closestLine = sp.StartLine;
          mnClosest = method;
        }

      // Zero means no method covering the line has a visible point.
      return mnClosest != null && mnClosest.IsInside(closestLine) ? closestLine : 0;
    }


    [Pure]
    public static System.Collections.Generic.IEnumerable<IManagedSymbolMethod> GetMethodsFromLine([NotNull] this IManagedSymbolDocument document, int line)
    {
      return document.Methods.Where(x => x.IsInside(line));
    }

    [Pure]
    [CanBeNull]
    public static IManagedSequencePoint GetSequencePoint([NotNull] this IManagedSymbolMethod method, uint offset, bool canNearestNonHidden)
    {
      var result = method.GetCurrentSequencePoint(offset);
      // A hidden point is replaced by the nearest visible one only when the caller allows it; a
      // missing or visible point is returned as is.
      return (result == null || !result.IsHidden || !canNearestNonHidden) ? result : method.GetNearestSequencePoint(result);
    }

    /// <summary>The point at an IL offset (isIL); the symbols map no native offsets.</summary>
    [Pure]
    [CanBeNull]
    public static IManagedSequencePoint GetSequencePoint([NotNull] this IManagedSymbolMethod method, uint offset, bool canNearestNonHidden = false, bool isIL = true)
    {
      if (!isIL) throw new NotSupportedException("Sequence points are looked up by IL offset only");
      return method.GetSequencePoint(offset, canNearestNonHidden);
    }

    /// <summary>The point with exactly this span, else the first visible point the span starts in.</summary>
    [CanBeNull]
    public static IManagedSequencePoint GetSequencePoint([NotNull] this IManagedSymbolMethod method, Debugger.Common.EnC.PositionSpan span, bool canBeHidden)
    {
      // First an exact span match is tried; failing that, the first point whose range contains the
      // span's start, with both ends inclusive.
      var points = method.SequencePoints.Where(x => canBeHidden || !x.IsHidden).ToList();
      return points.FirstOrDefault(x => x.StartLine == span.StartLine && x.StartColumn == span.StartColumn && x.EndLine == span.EndLine && x.EndColumn == span.EndColumn)
             ?? points.FirstOrDefault(x => (x.StartLine < span.StartLine || x.StartLine == span.StartLine && x.StartColumn <= span.StartColumn) &&
                                           (x.EndLine > span.StartLine || x.EndLine == span.StartLine && x.EndColumn >= span.StartColumn));
    }

    public static Debugger.Common.EnC.PositionSpan ToPositionSpan([NotNull] this IManagedSequencePoint sequencePoint) =>
      new Debugger.Common.EnC.PositionSpan(sequencePoint.StartLine, sequencePoint.StartColumn, sequencePoint.EndLine, sequencePoint.EndColumn);

    [CanBeNull]
    public static IManagedSequencePoint GetNearestSequencePoint([NotNull] this IManagedSymbolMethod method, [NotNull] IManagedSequencePoint sequencePoint)
    {
      // Hidden points score long.MaxValue, so any visible point beats them.
      return method.SequencePoints.TakeMin(point => point.IsHidden ? long.MaxValue : Math.Abs(point.Offset - sequencePoint.Offset));
    }

    [CanBeNull]
    public static IManagedSequencePoint GetCurrentSequencePoint([NotNull] this IManagedSymbolMethod method, uint offset)
    {
      var sequencePoints = method.SequencePoints;
      if (sequencePoints.Count == 0 || sequencePoints.First().Offset > offset)
        return null;

      for (var index = 1; index < sequencePoints.Count; ++index)
      {
        // The first point at or past the offset decides: an exact match is returned, otherwise the
        // previous point. With offsets 0, 8 and 20, offset 10 gives the point at 8 and offset 30
        // the last point.
        if (sequencePoints[index].Offset >= offset)
        {
          if (sequencePoints[index].Offset == offset)
            return sequencePoints[index];
          return sequencePoints[index - 1];
        }
      }

      return sequencePoints.Last();
    }

    [CanBeNull]
    public static IManagedSequencePoint GetNextSequencePoint([NotNull] this IManagedSymbolMethod method, [NotNull] IManagedSequencePoint currentSequencePoint)
    {
      var points = method.SequencePoints;
      var currentIdx = points.IndexOf(currentSequencePoint);
      // A point missing from the list, or the last one, is returned unchanged rather than null.
      if (currentIdx < 0)
        return currentSequencePoint;
      if (currentIdx == points.Count - 1)
        return currentSequencePoint;
      return points[currentIdx + 1];
    }

    [CanBeNull]
    public static Tuple<IManagedSequencePoint, IManagedSequencePoint> GetCurrentAndNextSequencePointsByExpressionRange(
      [NotNull] this IManagedSymbolMethod method, [NotNull] ExpressionRange expressionRange)
    {
      var sequencePoints = method.SequencePoints;
      if (sequencePoints.IsEmpty())
        return null;

      var idx            = 0;
      IManagedSequencePoint current = null;
      for (; idx < sequencePoints.Count; idx++)
      {
        var p = sequencePoints[idx];
        // Each point is tested against its own document, so only the position matters; the first
        // point containing the range start becomes current.
        if (!p.IsInside(p.Document.Url, expressionRange.StartLine, expressionRange.StartColumn))
          continue;
        current = p;
        // Advances past current, since break skips the loop increment and the second scan must
        // start at the following point.
        idx++;
        break;
      }

      if (current == null)
        return null;

      var next = current;

      for (; idx < sequencePoints.Count; idx++)
      {
        var p = sequencePoints[idx];
        // Before means the range end precedes this point, so next is the first later point that
        // starts after the expression ends; if none does, next stays equal to current.
        if (p.GetRelativePositionOfPoint(p.Document.Url, expressionRange.EndLine, expressionRange.EndColumn) != RelativePosition.Before)
          continue;

        next = p;
        break;
      }

      return Tuple.Create(current, next);
    }

    [CanBeNull]
    public static IManagedSequencePoint GetSequencePoint([NotNull] this IManagedSymbolMethod method, [NotNull] IManagedSymbolUrl fileName, int line, int column)
    {
      IManagedSequencePoint best            = null;
      IManagedSequencePoint bestInsideLine  = null;
      IManagedSequencePoint closestOutside  = null;

      // Three candidates are kept: the earliest-starting point containing the position, the
      // earliest point starting on the requested line but ending before the position, and the
      // earliest point starting after the position; they are preferred in that order.
      foreach (var sp in method.SequencePoints)
      {
        switch (sp.GetRelativePositionOfPoint(fileName, line, column))
        {
          case RelativePosition.Unknown:
            continue;
          case RelativePosition.Before:
          {
            // Once a containing point is found, later points starting after the position are
            // ignored.
            if (best != null || (closestOutside != null && !sp.IsBefore(closestOutside)))
              continue;
            closestOutside = sp;
            continue;
          }
          case RelativePosition.Inside:
          {
            if (best != null && !sp.IsBefore(best))
              continue;
            best = sp;
            continue;
          }
          // Only points that begin on the requested line count here, and only while no containing
          // point has been found.
          case RelativePosition.After when best == null && sp.StartLine == line:
          {
            if (bestInsideLine == null || sp.IsBefore(bestInsideLine))
              bestInsideLine = sp;
            break;
          }
        }
      }

      return best ?? bestInsideLine ?? closestOutside;
    }

    [NotNull, ItemNotNull]
    public static System.Collections.Generic.IEnumerable<Tuple<IManagedSymbolMethod, IManagedSequencePoint[]>> ResolveBestMethodAndSequencePoints(
      [NotNull] this IManagedSymbolDocument document, int line, int column, bool isMultiMethodBreakpoint)
    {
      var helper = new MethodAndSequencePointResolveProcessor(document, line, column, isMultiMethodBreakpoint);
      return helper.Process();
    }
    
    public static bool IsInternal([NotNull] this IManagedSymbolDocument document)
    {
      return document.Origin == default(JetBrains.Metadata.Debug.DebugDataOrigin);
    }

    public static System.Collections.Generic.IEnumerable<IManagedSequencePoint> GetNonHiddenSequencePoints(this IManagedSymbolMethod method)
    {
      return method.SequencePoints.Where(x => !x.IsHidden);
    }
    
    
    public static bool NameEquals([NotNull] this IManagedSymbolDocument document, [NotNull] string path)
    {
      return document.Url.OriginUrl == path || document.NameEquals(FileSystemPath.TryParse(path));
    }
    
    public static bool NameEquals([NotNull] this IManagedSymbolDocument document, [NotNull] FileSystemPath path)
    {
      return FileSystemPath.TryParse(document.Url.ResolveUserPathOrConvertUrl().Path) == path || document.Url.OriginUrl == path.FullPath;
    }
    
    public static bool NameEquals([NotNull] this IManagedSymbolDocument document, [NotNull] IManagedSymbolDocument other)
    {
      return document.Url.OriginUrl == other.Url.OriginUrl;
    }

    /// <summary>
    /// Unknown covers other documents and hidden points; Before and After mean the queried position
    /// lies before or after the point.
    /// </summary>
    public enum RelativePosition
    {
      Unknown,
      Before,
      Inside,
      After
    }
  }
}
