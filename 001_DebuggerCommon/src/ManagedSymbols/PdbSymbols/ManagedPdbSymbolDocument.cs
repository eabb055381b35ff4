/*
 * Represents one source document from a PDB: its URL is converted through the reader's path
 * resolution manager once at construction, and its methods are fetched from the reader by document
 * index on first request and cached.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Metadata.Debug;
using JetBrains.Util;

namespace Debugger.Common.ManagedSymbols.PdbSymbols;

public class ManagedPdbSymbolDocument : IManagedSymbolDocument
{
  [NotNull]
  private readonly IManagedSymbolReaderInternal myInternalReader;
  private readonly int myIndex;
  [CanBeNull]
  private IReadOnlyList<IManagedSymbolMethod> myMethods;

  public  DebugDataOrigin Origin { get; }

  public IManagedSymbolUrl Url { get; }
  public System.Guid CheckSumAlgorithmId { get; }
  public byte[] Checksum { get; }

  /// <summary>
  /// index must be the key under which the reader stores this document, since Methods passes it
  /// back to GetMethodsFromDocument; checksum may be null.
  /// </summary>
  public ManagedPdbSymbolDocument(
    [NotNull] string originUrl,
    System.Guid checkSumAlgorithmId,
    [CanBeNull] byte[] checksum,
    [NotNull] IManagedSymbolReaderInternal internalReader,
    int index,
    DebugDataOrigin origin
  )
  {
    Url = internalReader.PathResolutionManager.ToManagedSymbolUrl(new SymbolUrl(originUrl));
    CheckSumAlgorithmId = checkSumAlgorithmId;
    Checksum = checksum;
    myInternalReader = internalReader;
    myIndex = index;
    Origin = origin;
  }

  public IReadOnlyList<IManagedSymbolMethod> Methods => myMethods ?? (myMethods = myInternalReader.GetMethodsFromDocument(myIndex));
}
