/*
 * Collapses a run of sequence points into composites, walking the input once with a shared cursor.
 * Each composite starts at the point under the cursor and absorbs every following point whose
 * first instruction has a different offset from its redirect target. A point with no instructions,
 * or one that is not redirected, starts a new composite. For example, A (plain), B and C
 * (redirected) and D (plain) give [A+B+C, D]. The first input point always starts a composite,
 * even if it is redirected.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Metadata.IL;

namespace Debugger.Common.ManagedSymbols
{
  public class SequencePointMerger
  {
    private readonly IReadOnlyList<ExtendedSequencePoint> myExtendedSequencePoints;
    private int myCurrentIndex;

    private SequencePointMerger([NotNull] IReadOnlyList<ExtendedSequencePoint> extendedSequencePoints)
    {
      myExtendedSequencePoints = extendedSequencePoints;
      myCurrentIndex = 0;
    }

    /// <summary>
    ///   Merges sequence points that are redirected
    /// </summary>
    /// <param name="extendedSequencePoints">Sequence points and instructions handled at this sequence point</param>
    /// <returns>Merged sequence points without redirections</returns>
    public static IReadOnlyList<IManagedSequencePoint> Merge([NotNull] IReadOnlyList<ExtendedSequencePoint> extendedSequencePoints)
    {
      return new SequencePointMerger(extendedSequencePoints).Merge();
    }

    private IReadOnlyList<IManagedSequencePoint> Merge()
    {
      var result = new List<IManagedSequencePoint>();
      while (myCurrentIndex < myExtendedSequencePoints.Count)
      {
        var sequencePoint = MergeWhileNeedRedirect();
        result.Add(sequencePoint);
      }

      return result;
    }


    private CompositeSequencePoint MergeWhileNeedRedirect()
    {
      var currentSequencePoint = CreateCompositeSequencePoint();

      // The pre-increment steps past the point consumed by the constructor. An early return leaves
      // the cursor on the point that was not merged, so Merge's loop starts the next composite
      // from it.
      while (++myCurrentIndex < myExtendedSequencePoints.Count)
      {
        var nextSequencePoint = GetCurrentSequencePoint();
        if (!NeedRedirect(nextSequencePoint))
          return currentSequencePoint;

        currentSequencePoint.MergeSequencePoint(nextSequencePoint);
      }

      return currentSequencePoint;
    }

    private ExtendedSequencePoint GetCurrentSequencePoint() => myExtendedSequencePoints[myCurrentIndex];

    private CompositeSequencePoint CreateCompositeSequencePoint() => new CompositeSequencePoint(GetCurrentSequencePoint());

    private static bool NeedRedirect(ExtendedSequencePoint sequencePoint)
    {
      var firstInstruction = sequencePoint.Instructions.FirstOrDefault();
      var instruction = firstInstruction.Instruction;
      // The cast to object forces a reference null check. An empty Instructions list yields a
      // default pair whose Instruction is null, which counts as no redirect.
      return (object) instruction != null && instruction.Offset != firstInstruction.RedirectedInstruction.Offset;
    }
  }
}
