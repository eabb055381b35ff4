using Debugger.Common.ManagedSymbols;
using JetBrains.Annotations;

namespace Debugger.Common.PathResolution
{
  /// <summary>
  /// Maps the URLs that symbols store to the paths of the user's files and back.
  /// </summary>
  public interface IPathResolutionManager
  {
    /// <summary>
    /// The symbol URL, among those the session's symbols hold, that resolves to the user path; null when none does.
    /// </summary>
    [CanBeNull]
    IManagedSymbolUrl TryResolve([NotNull] IUserDebugPath path);

    /// <summary>
    /// The user path a resolver maps the symbol URL to; null when no resolver knows it.
    /// </summary>
    [CanBeNull]
    IUserDebugPath TryResolve([NotNull] ISymbolUrl url);

    [NotNull]
    IUserDebugPath CreateUserPathFrom([NotNull] string path);

    [NotNull]
    IManagedSymbolUrl ToManagedSymbolUrl([NotNull] ISymbolUrl url);

    [NotNull]
    IVirtualPathSymbolManager GetPathSymbolManager([NotNull] ISymbolUrl url);

    [NotNull]
    IVirtualPathSymbolManager GetPathSymbolManager([NotNull] IUserDebugPath path);
  }
}
