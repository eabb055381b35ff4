using System.Collections.Generic;
using System.Linq;
using System.Text;
using DORSANEX.Plugin.Dal.Storage.Impl;
using JetBrains.Annotations;
using SequencePoint = DORSANEX.Plugin.Model.SequencePoint;
using StackFrame = DORSANEX.Plugin.Model.StackFrame;

namespace DORSANEX.Plugin.Actions
{
  public static partial class IssueEx
  {
    /// <summary>
    /// The line and column where the sequence point starts, both from 1 as the debug symbols give them.
    /// </summary>
    public static (int line, int column) GetRangeStart([NotNull] SequencePoint sequencePoint)
    {
      return (sequencePoint.DocumentPosition.StartLine, sequencePoint.DocumentPosition.StartColumn);
    }

    public static StringBuilder AppendIssueStackFrames(this StringBuilder stringBuilder,
      [NotNull] IEnumerable<StackFrame> stackFrames, [CanBeNull] ModifiedRangeStorage modifiedRangeStorage, bool showNamespaces = true)
    {
      return stringBuilder.AppendIssueStackFrames(stackFrames.ToArray(), modifiedRangeStorage, showNamespaces);
    }
  }
}
