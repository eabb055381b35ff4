/*
 * Builds a ManagedPdbSymbolDocument from a metadata DebugDocument, copying its URL, checksum
 * algorithm, checksum and index and attaching the caller's reader and origin.
 */
using Debugger.Common.ManagedSymbols;
using Debugger.Common.ManagedSymbols.PdbSymbols;
using JetBrains.Annotations;
using JetBrains.Metadata.Debug;

namespace Debugger.Common.Utils
{
  public static class DebugDataUtil
  {
    public static ManagedPdbSymbolDocument ToManagedPdbDocument(
      [NotNull] this DebugDocument document,
      [NotNull] IManagedSymbolReaderInternal reader,
      DebugDataOrigin origin)
    {
      return new ManagedPdbSymbolDocument(document.URL, document.ChecksumAlgorithmId, document.Checksum, reader, document.Index, origin);
    }
  }
}
