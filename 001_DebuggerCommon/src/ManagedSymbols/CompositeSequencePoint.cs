/*
 * Merges several sequence points from one document into a single span that covers all of them, and
 * keeps their IL instructions in one list sorted by offset. It is built from one
 * ExtendedSequencePoint and then grown through MergeSequencePoint. Hidden points passed to
 * MergeSequencePoint are ignored. If the accumulated point is still hidden, the first visible
 * point merged replaces its span, document and offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Util;
using Debugger.Common.Utils;

namespace Debugger.Common.ManagedSymbols
{
  public class CompositeSequencePoint : ManagedSequencePoint
  {
    /// <summary>
    /// Holds the instructions of every point absorbed so far, kept ordered by IL offset. These
    /// include the starting point's instructions even when that point was hidden and its span was
    /// later replaced.
    /// </summary>
    private readonly List<ExtendedInstruction> myInstructions = new List<ExtendedInstruction>();

    private int myStartLine;
    private int myEndLine;
    private int myStartColumn;
    private int myEndColumn;
    private int myOffset;
    private bool myIsHidden;
    private IManagedSymbolDocument myDocument;

    public override int StartLine => myStartLine;
    public override int EndLine => myEndLine;
    public override int StartColumn => myStartColumn;
    public override int EndColumn => myEndColumn;
    public override int Offset => myOffset;
    public override bool IsHidden => myIsHidden;
    public override IManagedSymbolDocument Document => myDocument;

    public IReadOnlyList<ExtendedInstruction> Instructions => myInstructions;

    public CompositeSequencePoint(ExtendedSequencePoint sequencePoint)
    {
      Copy(sequencePoint);
    }

    public void MergeSequencePoint(ExtendedSequencePoint sequencePoint)
    {
      if (sequencePoint.SequencePoint.IsHidden)
        return;
      if (!ManagedSymbolsUtil.NameEquals(Document, sequencePoint.SequencePoint.Document))
        throw new InvalidOperationException($"Could not merge sequencePoint with URL {sequencePoint.SequencePoint.Document.Url.OriginUrl} to sequencePoint with URL {Document.Url.OriginUrl}");

      // A hidden accumulator has no usable span, so Copy overwrites every field. AddInstructions
      // only appends, so earlier instructions stay in the list.
      if (IsHidden)
      {
        Copy(sequencePoint);
      }
      else
      {
        // Lines and columns are combined independently. For example, merging 3:10–3:20 with
        // 5:2–5:8 gives 3:2–5:20.
        myStartLine = Math.Min(sequencePoint.SequencePoint.StartLine, myStartLine);
        myStartColumn = Math.Min(sequencePoint.SequencePoint.StartColumn, StartColumn);

        myEndLine = Math.Max(sequencePoint.SequencePoint.EndLine, EndLine);
        myEndColumn = Math.Max(sequencePoint.SequencePoint.EndColumn, EndColumn);
        AddInstructions(sequencePoint.Instructions);
      }

      // Only visible points reach this line, so Offset becomes the smallest offset among the
      // points merged, counting the starting point only if it was visible.
      myOffset = Math.Min(sequencePoint.SequencePoint.Offset, Offset);
    }

    private void Copy(ExtendedSequencePoint sequencePoint)
    {
      myStartLine = sequencePoint.SequencePoint.StartLine;
      myEndLine = sequencePoint.SequencePoint.EndLine;
      myStartColumn = sequencePoint.SequencePoint.StartColumn;
      myEndColumn = sequencePoint.SequencePoint.EndColumn;
      myOffset = sequencePoint.SequencePoint.Offset;

      myIsHidden = sequencePoint.SequencePoint.IsHidden;
      myDocument = sequencePoint.SequencePoint.Document;
      
      AddInstructions(sequencePoint.Instructions);
    }
    
    private void AddInstructions(IEnumerable<ExtendedInstruction> instructions)
    {
      myInstructions.AddRange(instructions);
      // Re-sorting after every append keeps the list ordered by offset, whatever order the points
      // are merged in.
      myInstructions.Sort((first, second) => first.Instruction.Offset.CompareTo(second.Instruction.Offset));
    }
  }
}
