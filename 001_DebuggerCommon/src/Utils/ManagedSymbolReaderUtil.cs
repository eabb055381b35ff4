/*
 * Classifies a managed symbol reader by its concrete type. Any ManagedPdbSymbolReader counts as
 * PDB, and it counts as portable only when its Type is Portable or EmbeddedPortable.
 */
using JetBrains.Annotations;
using JetBrains.Metadata.Utils.PE.Directories;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.ManagedSymbols.PdbSymbols;

namespace Debugger.Common.Utils
{
  public static class ManagedSymbolReaderUtil
  {
    public static bool IsPortable([NotNull] this IManagedSymbolReader reader)
    {
      return reader is ManagedPdbSymbolReader pdbReader && (pdbReader.Type == DebugInfoType.EmbeddedPortable || pdbReader.Type == DebugInfoType.Portable);
    }
    
    public static bool IsPdb([NotNull] this IManagedSymbolReader reader)
    {
      return reader is ManagedPdbSymbolReader;
    }
  }
}
