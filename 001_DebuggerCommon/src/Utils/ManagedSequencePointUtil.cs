using Debugger.Common.ManagedSymbols;
using JetBrains.Annotations;

namespace Debugger.Common.Utils
{
  /// <summary>
  /// Symbols may leave a point's end unknown (zero or negative); these read it as the start line and the end of
  /// that line.
  /// </summary>
  public static class ManagedSequencePointUtil
  {
    [Pure]
    public static int EndLineOrStartLineIfInvalid([NotNull] this IManagedSequencePoint sequencePoint) =>
      sequencePoint.EndLine < sequencePoint.StartLine ? sequencePoint.StartLine : sequencePoint.EndLine;

    [Pure]
    public static int EndColumnOrMaxValue([NotNull] this IManagedSequencePoint sequencePoint) =>
      sequencePoint.EndColumn <= 0 ? int.MaxValue : sequencePoint.EndColumn;
  }
}
