using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Util;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Client.ManagedSymbols
{
  /// <summary>
  /// Picks the sequence point, and its method, where a breakpoint at a given line and column should
  /// bind in one document.
  /// </summary>
  public class MethodAndSequencePointResolveProcessor
  {
    private readonly IManagedSymbolDocument myDocument;
    private readonly int myColumn;
    private readonly bool myIsMultiMethodBreakpoint;
    private readonly IManagedSymbolMethod[] myMethods;
    private readonly int myLine;
    
    private IManagedSymbolMethod myBestMethod;
    private IManagedSymbolMethod myBestLeftSideMethod;
    private IManagedSymbolMethod myBestRightSideMethod;
    private IManagedSequencePoint myBestSp;
    private IManagedSequencePoint myBestLeftSideSp;
    private IManagedSequencePoint myBestRightSideSp;

    public MethodAndSequencePointResolveProcessor(IManagedSymbolDocument document, int line, int column, bool isMultiMethodBreakpoint)
    {
      myDocument = document;
      myColumn = column;
      myIsMultiMethodBreakpoint = isMultiMethodBreakpoint;
      myMethods = document.GetMethodsFromLine(line).ToArray();
      // The requested line moves to the nearest line that the found methods cover, and all later
      // matching uses that line.
      myLine = myMethods.FindClosestLine(line);
    }
    
    /// <returns>Tuple of best method and invocations of this method</returns>
    public IEnumerable<Tuple<IManagedSymbolMethod, IManagedSequencePoint[]>> Process()
    {
      if (!myIsMultiMethodBreakpoint)
        return ProcessSingleMethodBreakpoint();
      
      // See mono/mono: frontend/Debugger/DebuggerEngine.cs

      // Resolve breakpoint first resolves method by source line then re-resolves by instruction
      // Resolving by instruction returns not only the instruction but sequence points surrounding it
      // And then it checks if two methods with the same generic definition has the same SPs
      // Where more then two methods exist if any two has the same SPs then they are interpreted 
      // as a single method with multiple identical implementations

      // However, canonical methods should be removed
      return ProcessMultiMethodBreakpoint();
    }

    // see ResolveBreakpoint in mono/mono : frontend/Debugger/DebuggerEngine.cs
    private IEnumerable<Tuple<IManagedSymbolMethod, IManagedSequencePoint[]>> ProcessSingleMethodBreakpoint()
    {
      // Best-so-far fields are instance state, so they must be reset before each pass or results
      // would leak across methods.
      ClearState();

      foreach (var method in myMethods)
        ProcessMethod(method);

      var result = CollectResult();
      if (result == null)
        return EmptyList<Tuple<IManagedSymbolMethod, IManagedSequencePoint[]>>.Enumerable;
      return new[] {result};
    }

    private IEnumerable<Tuple<IManagedSymbolMethod, IManagedSequencePoint[]>> ProcessMultiMethodBreakpoint()
    {
      // Primary step should always be the same as for single method breakpoint
      var anchor = ProcessSingleMethodBreakpoint().FirstOrDefault();
      if (anchor == null)
        yield break;
      
      // Now when we have found the primary sequence point match, we can use this
      // sequence point match as an anchor point, and then look for other methods
      // that also matches on this anchor point (ie. they are different
      // instantiations (generic or blocks) of the same method).
      var candidates = GetCandidates(anchor);

      foreach (var candidate in candidates)
      {
        ClearState();

        ProcessMethod(candidate);

        var result = CollectResult();
        if (result != null)
          yield return result;
      }
    }

    /// <summary>
    /// Candidates must have the same number of sequence points as the anchor method and share at
    /// least one exact span with the anchor's chosen points.
    /// </summary>
    private IEnumerable<IManagedSymbolMethod> GetCandidates([NotNull] Tuple<IManagedSymbolMethod, IManagedSequencePoint[]> pair)
    {
      return myMethods.Where(candidate =>
      {
        var candidateSequencePoints = candidate.SequencePoints;
        var bestMethod = pair.Item1;
        if (candidateSequencePoints.Length != bestMethod.SequencePoints.Length)
          return false;

        var bestSequencePoints = pair.Item2;
        return bestSequencePoints.Any(bestSequencePoint =>
          candidateSequencePoints.Any(
            candidateSequencePoint =>
              candidateSequencePoint.StartLine == bestSequencePoint.StartLine &&
              candidateSequencePoint.StartColumn == bestSequencePoint.StartColumn &&
              candidateSequencePoint.EndLine == bestSequencePoint.EndLine &&
              candidateSequencePoint.EndColumn == bestSequencePoint.EndColumn
          )
        );
      });
    }

    private void ProcessMethod(IManagedSymbolMethod method)
    {
      foreach (var sp in method.GetNonHiddenSequencePoints())
      {
        // Points from other documents can share a method, for example through inlined or included
        // code.
        if (!sp.Document.NameEquals(myDocument) || sp.IsHidden)
          continue;

        if (sp.IsInside(myDocument.URL, myLine, myColumn))
        {
          // A covering point replaces the current one when it starts inside it, so the innermost
          // point wins; at an identical start the lower or equal IL offset wins.
          if (myBestSp == null || (myBestSp.IsInside(myDocument.URL, sp.StartLine, sp.StartColumn) &&
                                   (myBestSp.StartLine != sp.StartLine ||
                                    myBestSp.StartColumn != sp.StartColumn ||
                                    myBestSp.Offset >= sp.Offset))
          )
          {
            myBestSp = sp;
            myBestMethod = method;
          }
        }
        else if (sp.StartLine == myLine && sp.StartColumn <= myColumn)
        {
          if (myBestLeftSideSp == null || myBestLeftSideSp.EndColumnOrMaxValue() < sp.EndColumnOrMaxValue())
          {
            myBestLeftSideSp = sp;
            myBestLeftSideMethod = method;
          }
        }
        else if (sp.StartLine >= myLine)
        {
          if (myBestRightSideSp == null || myBestRightSideSp.StartLine > sp.StartLine ||
              (myBestRightSideSp.StartLine == sp.StartLine && myBestRightSideSp.StartColumn > sp.StartColumn))
          {
            myBestRightSideSp = sp;
            myBestRightSideMethod = method;
          }
        }
      }
    }

    [CanBeNull]
    private Tuple<IManagedSymbolMethod, IManagedSequencePoint[]> CollectResult()
    {
      IManagedSequencePoint finalSp;
      IManagedSymbolMethod finalMethod;
      // The nearest following point is preferred when it sits on the target line or nothing
      // precedes it; otherwise the preceding point on the line is used.
      if (myBestRightSideSp != null && (myBestLeftSideSp == null || myBestRightSideSp.StartLine == myLine))
      {
        finalSp = myBestRightSideSp;
        finalMethod = myBestRightSideMethod;
      }
      else
      {
        finalSp = myBestLeftSideSp;
        finalMethod = myBestLeftSideMethod;
      }

      if (finalSp != null)
      {
        // A fallback overrides the covering point unless that point begins exactly on the target
        // line.
        if (myBestSp == null ||
            myLine != myBestSp.StartLine)
        {
          myBestSp = finalSp;
          myBestMethod = finalMethod;
        }
      }

      if (myBestSp == null || myBestMethod == null)
        return null;

      return Tuple.Create(myBestMethod, Mono.Debugging.Utils.CollectionUtil.WrapInArray(myBestSp));
    }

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
