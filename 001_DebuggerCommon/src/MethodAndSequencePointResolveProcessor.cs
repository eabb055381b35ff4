/*
 * Maps a requested breakpoint line and column in a symbol document to the method and sequence
 * point where execution should stop. The constructor collects the methods with code on that line
 * and snaps the line to the closest one they cover. Each pass clears the six best-candidate
 * fields, scans sequence points through ProcessMethod, and reduces the survivors with
 * CollectResult. Because these fields are shared mutable state, ClearState must run before every
 * scan, and CollectResult may run only after one. For a multi-method breakpoint, the scan is
 * repeated for each method whose sequence points match the single best result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.Utils;
using JetBrains.Annotations;
using JetBrains.Util;

namespace Debugger.Common
{
  public class MethodAndSequencePointResolveProcessor
  {
    [NotNull] private readonly IManagedSymbolDocument myDocument;
    private readonly int myColumn;
    private readonly bool myIsMultiMethodBreakpoint;

    [NotNull] private readonly IManagedSymbolMethod[] myMethods;
    private readonly int myLine;
    private IManagedSymbolMethod myBestMethod;
    private IManagedSymbolMethod myBestLeftSideMethod;
    private IManagedSymbolMethod myBestRightSideMethod;
    private IManagedSequencePoint myBestSp;
    private IManagedSequencePoint myBestLeftSideSp;
    private IManagedSequencePoint myBestRightSideSp;
    
    public MethodAndSequencePointResolveProcessor(
      [NotNull] IManagedSymbolDocument document,
      int line,
      int column,
      bool isMultiMethodBreakpoint)
    {
      myDocument = document;
      myColumn = column;
      myIsMultiMethodBreakpoint = isMultiMethodBreakpoint;
      
      myMethods = ManagedSymbolsUtil.GetMethodsFromLine(document, line).ToArray();
      // myLine can differ from the requested line; all later comparisons use this snapped value.
      myLine = ManagedSymbolsUtil.FindClosestLine(myMethods, line);
    }

    [NotNull]
    [ItemNotNull]
    public IEnumerable<Tuple<IManagedSymbolMethod, IManagedSequencePoint[]>> Process()
    {
      if (!myIsMultiMethodBreakpoint)
        return ProcessSingleMethodBreakpoint();
      return ProcessMultiMethodBreakpoint();
    }

    [NotNull]
    [ItemNotNull]
    private IEnumerable<Tuple<IManagedSymbolMethod, IManagedSequencePoint[]>> ProcessSingleMethodBreakpoint()
    {
      ClearState();

      foreach (var method in myMethods)
        ProcessMethod(method);

      var pair = CollectResult();
      // A null result becomes an empty sequence rather than a null element.
      return pair != null ? new []{pair} : EmptyList<Tuple<IManagedSymbolMethod, IManagedSequencePoint[]>>.Enumerable;
    }

    [NotNull]
    [ItemNotNull]
    private IEnumerable<Tuple<IManagedSymbolMethod, IManagedSequencePoint[]>> ProcessMultiMethodBreakpoint()
    {
      // Takes the single-method winner first; with no winner, the multi-method case yields
      // nothing.
      var item = ProcessSingleMethodBreakpoint().FirstOrDefault();
      if (item == null)
        yield break;

      var bestCandidates = GetCandidates(item);

      foreach (var bestCandidate in bestCandidates)
      {
        ClearState();
        ProcessMethod(bestCandidate);
        var result = CollectResult();
        if (result != null)
        {
          yield return result;
        }
      }
    }

    [NotNull]
    private IEnumerable<IManagedSymbolMethod> GetCandidates([NotNull] Tuple<IManagedSymbolMethod, IManagedSequencePoint[]> pair)
    {
      return myMethods.Where(candidate =>
      {
        var candidateSequencePoints = candidate.SequencePoints;
        // A candidate must have the same number of sequence points as the winning method and share
        // at least one exact span with the winning point; the winner itself always qualifies.
        if (candidateSequencePoints.Count != pair.Item1.SequencePoints.Count)
          return false;

        var bestSequencePoints = pair.Item2;
        return bestSequencePoints.Any(bestSequencePoint =>
          candidateSequencePoints.Any(candidateSequencePoint =>
            candidateSequencePoint.StartLine == bestSequencePoint.StartLine &&
            candidateSequencePoint.StartColumn == bestSequencePoint.StartColumn &&
            candidateSequencePoint.EndLine == bestSequencePoint.EndLine &&
            candidateSequencePoint.EndColumn == bestSequencePoint.EndColumn));
      });
    }

    /// <summary>
    /// Sorts each point of this document into one of three buckets. The first is points containing
    /// the target position. The second is points that start on the target line at or before the
    /// column. The third is points that start later, either further along that line or on a
    /// following line.
    /// </summary>
    private void ProcessMethod(IManagedSymbolMethod method)
    {
      foreach (var nonHiddenSequencePoint in method.GetNonHiddenSequencePoints())
      {
        if (!nonHiddenSequencePoint.Document.Url.Match(myDocument.Url) || nonHiddenSequencePoint.IsHidden)
          continue;
          
        if (ManagedSymbolsUtil.IsInside(nonHiddenSequencePoint, myDocument.Url, myLine, myColumn))
        {
          // A containing point replaces the current one when it starts inside it, which means it
          // is nested or narrower. On an identical start, it replaces it only if its offset is not
          // larger, so the earliest offset wins ties.
          if (myBestSp == null ||
              (ManagedSymbolsUtil.IsInside(myBestSp, myDocument.Url, nonHiddenSequencePoint.StartLine, nonHiddenSequencePoint.StartColumn) &&
                  (myBestSp.StartLine != nonHiddenSequencePoint.StartLine ||
                      myBestSp.StartColumn != nonHiddenSequencePoint.StartColumn ||
                      myBestSp.Offset >= nonHiddenSequencePoint.Offset)))
          {
            myBestSp = nonHiddenSequencePoint;
            myBestMethod = method;
          }
          continue;
        }
          
        if (nonHiddenSequencePoint.StartLine == myLine && nonHiddenSequencePoint.StartColumn <= myColumn)
        {
          // On the left side, the point with the larger EndColumnOrMaxValue is kept.
          if (myBestLeftSideSp == null || myBestLeftSideSp.EndColumnOrMaxValue() < nonHiddenSequencePoint.EndColumnOrMaxValue())
          {
            myBestLeftSideSp = nonHiddenSequencePoint;
            myBestLeftSideMethod = method;
          }
        }
        else if (nonHiddenSequencePoint.StartLine >= myLine)
        {
          // On the right side, the earliest start is kept, comparing line first and then column.
          if (myBestRightSideSp == null || myBestRightSideSp.StartLine > nonHiddenSequencePoint.StartLine ||
              (myBestRightSideSp.StartLine == nonHiddenSequencePoint.StartLine && myBestRightSideSp.StartColumn > nonHiddenSequencePoint.StartColumn))
          {
            myBestRightSideSp = nonHiddenSequencePoint;
            myBestRightSideMethod = method;
          }
        }
      }
    }

    [CanBeNull]
    [ItemNotNull]
    private Tuple<IManagedSymbolMethod, IManagedSequencePoint[]> CollectResult()
    {
      var (sp, method) = (myBestRightSideSp != null && (myBestLeftSideSp == null || myBestRightSideSp.StartLine == myLine)) ? 
        (myBestRightSideSp, myBestRightSideMethod) : // prefer RightSideSp
        (myBestLeftSideSp, myBestLeftSideMethod);

      if (sp != null)
      {
        // The chosen neighbour overrides a containing point only if none exists or that point
        // starts on another line. This moves a hit inside a multi-line span starting earlier to a
        // point on the target line.
        if (myBestSp == null)
        {
          myBestSp = sp;
          myBestMethod = method;
        }
        else if (myLine != myBestSp.StartLine)
        {
          myBestSp = sp;
          myBestMethod = method;
        }
      }

      if (myBestSp == null || myBestMethod == null)
        return null;

      return Tuple.Create(myBestMethod, myBestSp.WrapInArray());
    }

    /// <summary>
    /// Resets every best-candidate field so that results from an earlier scan cannot leak into the
    /// next.
    /// </summary>
    private void ClearState()
    {
      myBestMethod = null;
      myBestLeftSideMethod = null;
      myBestRightSideMethod = null;
      myBestSp = null;
      myBestLeftSideSp = null;
      myBestRightSideSp = null;
    }
  }
}
