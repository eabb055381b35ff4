using Debugger.Common.ManagedSymbols;
using JetBrains.Annotations;

namespace Debugger.Common.PathResolution
{
  /// <summary>
  /// A source path as the user sees it (a breakpoint's file), tied to the path resolution of its session.
  /// </summary>
  public interface IUserDebugPath
  {
    [NotNull]
    string Path { get; }

    [NotNull]
    IPathResolutionManager PathResolutionManager { get; }

    /// <summary>
    /// True when the symbol URL resolves to this path.
    /// </summary>
    bool Match([NotNull] ISymbolUrl url);
  }
}
