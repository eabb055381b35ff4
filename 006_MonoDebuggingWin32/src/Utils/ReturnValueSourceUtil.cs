using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Debugger.Common;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.PathResolution;
using JetBrains.Annotations;

namespace Mono.Debugging.Win32.Utils
{
  /// <summary>
  /// What the return-value names are looked up with: the source range of a sequence point and the call sites in it.
  /// </summary>
  public static class ReturnValueSourceUtil
  {
    /// <summary>A point whose end line is not set ends on its start line.</summary>
    public static int EndLineOrStartLineIfInvalid([NotNull] this IManagedSequencePoint sequencePoint) =>
      sequencePoint.EndLine >= sequencePoint.StartLine ? sequencePoint.EndLine : sequencePoint.StartLine;

    /// <summary>A point whose end column is not set runs to the end of its line.</summary>
    public static int EndColumnOrMaxValue([NotNull] this IManagedSequencePoint sequencePoint) =>
      sequencePoint.EndColumn > 0 ? sequencePoint.EndColumn : int.MaxValue;

    public static bool ExistsOnDebugMachine([NotNull] this IUserDebugPath path) => !string.IsNullOrEmpty(path.Path) && File.Exists(path.Path);

    /// <summary>The call sites of the source range, asked off the caller's thread.</summary>
    public static Task<IReadOnlyList<ExpressionCallSite>> GetExpressionListForRangeAsync([NotNull] this IExpressionRangeProvider provider,
      [NotNull] string path, int startLine, int startColumn, int endLine, int endColumn) =>
      Task.Run(() => provider.GetExpressionListForRange(path, startLine, startColumn, endLine, endColumn));
  }
}
