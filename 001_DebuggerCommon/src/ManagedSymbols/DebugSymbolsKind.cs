namespace Debugger.Common.ManagedSymbols
{
  /// <summary>
  /// Which symbols a session reads for its modules.
  /// </summary>
  public enum DebugSymbolsKind
  {
    None,
    Pdb,
    Mdb,
    MdbOrPdb,
    Embedded,
    DataSymbols,
    FullDebugInfo,
  }
}
