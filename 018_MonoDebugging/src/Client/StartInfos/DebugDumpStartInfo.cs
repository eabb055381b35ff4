using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Util;
using Microsoft.Diagnostics.Runtime;
using Microsoft.Diagnostics.Runtime.Utilities;

namespace Mono.Debugging.Client.StartInfos
{
  /// <summary>
  /// Debugging a memory dump instead of a live process.
  /// </summary>
  public class DebugDumpStartInfo : DebuggerStartInfo
  {
    public DebugDumpStartInfo([NotNull] string dumpPath)
    {
      DumpPath = dumpPath;
    }

    /// <summary>
    /// A dump opened by the dump reader, with the runtime found in it and the symbol files to load.
    /// </summary>
    public DebugDumpStartInfo([NotNull] IDataReader dataReader, [NotNull] ClrInfo clrInfo, [CanBeNull] ISymbolLocator symbolLocator,
      [NotNull] IReadOnlyCollection<FileSystemPath> symbols)
    {
      DataReader = dataReader;
      ClrInfo = clrInfo;
      SymbolLocator = symbolLocator;
      Symbols = symbols;
    }

    [NotNull] public string DumpPath { get; }

    [CanBeNull] public IDataReader DataReader { get; }
    [CanBeNull] public ClrInfo ClrInfo { get; }
    [CanBeNull] public ISymbolLocator SymbolLocator { get; }
    [NotNull] public IReadOnlyCollection<FileSystemPath> Symbols { get; } = new FileSystemPath[0];
  }
}
