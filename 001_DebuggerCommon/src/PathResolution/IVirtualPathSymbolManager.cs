using System.Collections.Generic;
using Debugger.Common.ManagedSymbols;
using JetBrains.Annotations;

namespace Debugger.Common.PathResolution
{
  /// <summary>
  /// One source file as the debugger knows it: its symbol URL, its user path and the symbol documents that name it.
  /// </summary>
  public interface IVirtualPathSymbolManager
  {
    /// <summary>
    /// True when the file is on disk under its user path.
    /// </summary>
    bool Exists();

    [NotNull, ItemNotNull]
    IReadOnlyList<IManagedSymbolDocument> GetDocuments();

    [CanBeNull]
    IManagedSymbolUrl TryGetSymbolUrl();

    [NotNull]
    IUserDebugPath ResolveBestUserPath();
  }
}
