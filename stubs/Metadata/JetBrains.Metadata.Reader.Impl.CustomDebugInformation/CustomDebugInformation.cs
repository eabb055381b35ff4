// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.Impl.CustomDebugInformation): the custom
// debug records of a method that the debugger reads (hoisted local scopes, async stepping points).
using System.Collections.Generic;
using JetBrains.Metadata.Access;

namespace JetBrains.Metadata.Reader.Impl.CustomDebugInformation
{
  /// <summary>The IL range in which a hoisted local of a state machine is in scope.</summary>
  public class StateMachineHoistedLocalScope
  {
    public StateMachineHoistedLocalScope(int startOffset, int endOffset)
    {
      StartOffset = startOffset;
      EndOffset = endOffset;
    }

    public int StartOffset { get; }
    public int EndOffset { get; }
    public int Length => EndOffset - StartOffset;
  }

  public class StateMachineHoistedLocalScopesData
  {
    public StateMachineHoistedLocalScopesData(IReadOnlyList<StateMachineHoistedLocalScope> scopes)
    {
      Scopes = scopes;
    }

    public IReadOnlyList<StateMachineHoistedLocalScope> Scopes { get; }
  }

  public class AsyncMethodSteppingInformationData
  {
    public AsyncMethodSteppingInformationData(int catchHandlerOffset, int[] yieldOffsets, int[] resumeOffsets, MetadataToken[] moveNextMethods)
    {
      CatchHandlerOffset = catchHandlerOffset;
      YieldOffsets = yieldOffsets;
      ResumeOffsets = resumeOffsets;
      MoveNextMethods = moveNextMethods;
    }

    /// <summary>-1 when the method has no catch handler.</summary>
    public int CatchHandlerOffset { get; }
    public int[] YieldOffsets { get; }
    public int[] ResumeOffsets { get; }
    public MetadataToken[] MoveNextMethods { get; }
  }
}
