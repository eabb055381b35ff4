using Debugger.Common.ManagedSymbols;
using JetBrains.Annotations;

namespace Debugger.Common.PathResolution
{
  /// <summary>
  /// One way of finding the user's file for a symbol URL; resolvers are asked by descending priority.
  /// </summary>
  public interface ISymbolToUserPathResolver
  {
    int Priority { get; }

    [CanBeNull]
    string TryResolve([NotNull] ISymbolUrl url);
  }
}
