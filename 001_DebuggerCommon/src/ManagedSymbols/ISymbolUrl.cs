using Debugger.Common.PathResolution;
using JetBrains.Annotations;

namespace Debugger.Common.ManagedSymbols
{
  /// <summary>
  /// A source document's URL exactly as the symbols store it.
  /// </summary>
  public interface ISymbolUrl
  {
    [NotNull]
    string OriginUrl { get; }

    ShortName ShortName { get; }
  }

  /// <summary>
  /// A symbol URL tied to the path resolution of its session, so it can be matched with other URLs and user paths.
  /// </summary>
  public interface IManagedSymbolUrl : ISymbolUrl
  {
    [NotNull]
    IPathResolutionManager PathResolutionManager { get; }

    /// <summary>
    /// True when both URLs name one source file: the same stored text or the same resolved user path.
    /// </summary>
    bool Match([NotNull] IManagedSymbolUrl other);
  }

  public class SymbolUrl : ISymbolUrl
  {
    public SymbolUrl([NotNull] string originUrl)
    {
      OriginUrl = originUrl;
      ShortName = ShortName.Create(originUrl);
    }

    public string OriginUrl { get; }
    public ShortName ShortName { get; }
    public override string ToString() => OriginUrl;
  }
}
