using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Debugger.Common.EnC
{
  [Flags]
  public enum ActiveStatementFlags
  {
    None = 0,
    IsLeafFrame = 1,
    PartiallyExecuted = 2,
    IsNonLeafFrame = 4,
    NonLeafFrame = IsNonLeafFrame,
    MayBeNonUserCode = 8,
    MethodUpToDate = 16,
  }

  /// <summary>
  /// A method of a module at one edit-and-continue version.
  /// </summary>
  public struct ActiveMethod
  {
    public ActiveMethod(Guid moduleId, int token, int version)
    {
      ModuleId = moduleId;
      Token = token;
      Version = version;
    }

    public ActiveMethod(Guid moduleId, uint token, uint version) : this(moduleId, (int) token, (int) version)
    {
    }

    public Guid ModuleId { get; }
    public int Token { get; }
    public int Version { get; }
  }

  public struct InstructionId
  {
    /// <summary>The instruction at ilOffset; the statement's IL ends at nextIlOffset (by default the same offset).</summary>
    public InstructionId(ActiveMethod method, int ilOffset, int nextIlOffset = -1)
    {
      Method = method;
      IlOffset = ilOffset;
      NextIlOffset = nextIlOffset < 0 ? ilOffset : nextIlOffset;
    }

    public ActiveMethod Method { get; }
    public int IlOffset { get; }
    public int NextIlOffset { get; }
  }

  /// <summary>
  /// A source span by lines and columns.
  /// </summary>
  public struct PositionSpan
  {
    public PositionSpan(int startLine, int startColumn, int endLine, int endColumn)
    {
      StartLine = startLine;
      StartColumn = startColumn;
      EndLine = endLine;
      EndColumn = endColumn;
    }

    public int StartLine { get; }
    public int StartColumn { get; }
    public int EndLine { get; }
    public int EndColumn { get; }
  }

  /// <summary>
  /// A statement some thread is executing, reported to the compiler that builds an edit-and-continue delta.
  /// </summary>
  public class ActiveStatement
  {
    public ActiveStatement(InstructionId instructionId, [NotNull] string filePath, PositionSpan span, ActiveStatementFlags flags, [NotNull] uint[] threadIds)
    {
      InstructionId = instructionId;
      FilePath = filePath;
      Span = span;
      Flags = flags;
      ThreadIds = threadIds;
    }

    public InstructionId InstructionId { get; }
    public string FilePath { get; }
    public PositionSpan Span { get; }
    public ActiveStatementFlags Flags { get; }
    public uint[] ThreadIds { get; }
  }

  /// <summary>
  /// Where an active statement moved to in the new version of its method.
  /// </summary>
  public class ActiveStatementDelta
  {
    public ActiveStatementDelta(Guid mvid, InstructionId oldInstructionId, PositionSpan newSpan, ActiveStatementFlags flags, int threadId)
    {
      Mvid = mvid;
      OldInstructionId = oldInstructionId;
      NewSpan = newSpan;
      Flags = flags;
      ThreadId = threadId;
    }

    public Guid Mvid { get; }
    public InstructionId OldInstructionId { get; }
    public PositionSpan NewSpan { get; }
    public ActiveStatementFlags Flags { get; }
    public int ThreadId { get; }
  }

  /// <summary>
  /// One edit-and-continue update of a module: metadata, IL and PDB deltas and the moved active statements.
  /// </summary>
  public class EnCDelta
  {
    public EnCDelta(Guid mvid, [NotNull] byte[] metadataDelta, [NotNull] byte[] ilDelta, [NotNull] byte[] pdbDelta,
      [NotNull] IReadOnlyList<ActiveStatementDelta> activeStatements)
    {
      Mvid = mvid;
      MetadataDelta = metadataDelta;
      ILDelta = ilDelta;
      PdbDelta = pdbDelta;
      ActiveStatements = activeStatements;
    }

    public Guid Mvid { get; }
    public byte[] MetadataDelta { get; }
    public byte[] ILDelta { get; }
    public byte[] PdbDelta { get; }
    public IReadOnlyList<ActiveStatementDelta> ActiveStatements { get; }
  }
}
