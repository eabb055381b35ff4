using System.Collections.Generic;
using JetBrains.Annotations;

namespace Debugger.Common
{
  /// <summary>
  /// The call sites in a source range, from the IDE's view of the source (for smart step into and return values).
  /// </summary>
  public interface IExpressionRangeProvider
  {
    [CanBeNull]
    IReadOnlyList<ExpressionCallSite> GetExpressionListForRange([NotNull] string path, int startLine, int startColumn, int endLine, int endColumn);

    /// <summary>
    /// The range of the expression that starts at the position in the file; ExpressionRange.Empty where none does.
    /// </summary>
    ExpressionRange GetExpressionRangeForStartOffset([NotNull] string path, int startLine, int startColumn);
  }
}
