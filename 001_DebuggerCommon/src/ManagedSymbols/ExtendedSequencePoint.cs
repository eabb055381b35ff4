/*
 * Pairs a sequence point with the IL instructions attributed to it, and pairs each instruction
 * with a redirect target. SequencePointMerger reads the first pair of each point to decide whether
 * that point joins the preceding one.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Metadata.IL;

namespace Debugger.Common.ManagedSymbols
{
  public struct ExtendedSequencePoint
  {
    public IManagedSequencePoint SequencePoint { get; }
    public IReadOnlyList<ExtendedInstruction> Instructions { get; }

    public ExtendedSequencePoint([NotNull] IManagedSequencePoint sequencePoint, [NotNull] IReadOnlyList<ExtendedInstruction> instructions)
    {
      SequencePoint = sequencePoint;
      Instructions = instructions;
    }

    public static ExtendedSequencePoint Create([NotNull] IManagedSequencePoint sequencePoint, [NotNull] IReadOnlyList<ExtendedInstruction> instructions)
    {
      return new ExtendedSequencePoint(sequencePoint, instructions);
    }
  }
  
  /// <summary>
  /// A default value has both instructions null. SequencePointMerger gets such a value from
  /// FirstOrDefault on an empty list and treats it as not redirected.
  /// </summary>
  public struct ExtendedInstruction
  {
    public JetBrains.Metadata.IL.Instruction Instruction { get; }
    
    /// <summary>
    ///   If not null then <see cref="Instruction"/> redirects to this
    /// </summary>
    public JetBrains.Metadata.IL.Instruction RedirectedInstruction { get; }

    public ExtendedInstruction([NotNull] JetBrains.Metadata.IL.Instruction instruction, [NotNull] JetBrains.Metadata.IL.Instruction redirectedInstruction)
    {
      Instruction = instruction;
      RedirectedInstruction = redirectedInstruction;
    }

    public static ExtendedInstruction Create([NotNull] JetBrains.Metadata.IL.Instruction instruction, [NotNull] JetBrains.Metadata.IL.Instruction redirectedInstruction)
    {
      return new ExtendedInstruction(instruction, redirectedInstruction);
    }
  }
}
