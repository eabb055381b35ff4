/*
 * Wraps one MDB source-file entry as a symbol document. Its file name is turned into a symbol URL
 * through the reader's path resolution manager at construction, the checksum comes from the entry,
 * and the methods are looked up from the reader by the entry's index on each read.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Metadata.Debug;
using JetBrains.Util;
using Mono.CompilerServices.SymbolWriter;
using Debugger.Common.ManagedSymbols;

namespace Mono.Debugging.Soft.MdbSymbols;

public class ManagedMdbSymbolDocument : IManagedSymbolDocument
{
  private readonly SourceFileEntry               mySourceFileEntry;
  private readonly IManagedSymbolReaderInternal  myInternalReader;

  public ManagedMdbSymbolDocument([NotNull] SourceFileEntry sourceFileEntry, [NotNull] IManagedSymbolReaderInternal internalReader)
  {
    mySourceFileEntry = sourceFileEntry;
    Url               = internalReader.PathResolutionManager.ToManagedSymbolUrl(new SymbolUrl(mySourceFileEntry.FileName));
    myInternalReader  = internalReader;
  }

  public DebugDataOrigin Origin => DebugDataOrigin.MANAGED;
  public IManagedSymbolUrl Url { get; }
  /// <summary>
  /// No checksum algorithm is recorded, so the empty GUID is reported alongside the entry's
  /// checksum bytes.
  /// </summary>
  public Guid CheckSumAlgorithmId => Guid.Empty;
  public byte[] Checksum => mySourceFileEntry.Checksum;

  public IReadOnlyList<IManagedSymbolMethod> Methods
    => myInternalReader.GetMethodsFromDocument(mySourceFileEntry.Index);
}
