using Debugger.Common.ManagedSymbols;
using JetBrains.Annotations;

namespace Debugger.Common.SymReaders
{
  public enum SymbolsType
  {
    Pdb,
    Embedded,
    Mdb,
  }

  /// <summary>
  /// A symbol reader with the raw symbol bytes it was read from (null when it was read from a file) and their format.
  /// </summary>
  public class SymbolsData
  {
    public SymbolsData([NotNull] IManagedSymbolReader reader, [CanBeNull] byte[] bytes, SymbolsType type)
    {
      Reader = reader;
      Bytes = bytes;
      Type = type;
    }

    [NotNull]
    public IManagedSymbolReader Reader { get; }

    [CanBeNull]
    public byte[] Bytes { get; }

    public SymbolsType Type { get; }
  }
}
