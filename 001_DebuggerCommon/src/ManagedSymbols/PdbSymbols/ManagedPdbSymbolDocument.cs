using JetBrains.Annotations;
using JetBrains.Metadata.Debug;
using JetBrains.Util;

namespace Mono.Debugging.Client.ManagedSymbols.PdbSymbols;

/// <summary>
/// Source document entry; its methods are fetched from the reader by the document's index on first
/// use.
/// </summary>
public class ManagedPdbSymbolDocument : IManagedSymbolDocument
{
  [NotNull]
  private readonly IManagedSymbolReaderInternal myInternalReader;
  private readonly int myIndex;
  [CanBeNull]
  private IManagedSymbolMethod[] myMethods;

  public  DebugDataOrigin Origin { get; }

  public FileSystemPath URL { get; }

  public string OriginUrl { get; }
  public System.Guid CheckSumAlgorithmId { get; }
  /// <summary>
  /// May be null when the symbol data has no checksum.
  /// </summary>
  public byte[] Checksum { get; }

  public ManagedPdbSymbolDocument(
    [NotNull] string originUrl,
    [NotNull] FileSystemPath url,
    System.Guid checkSumAlgorithmId,
    [CanBeNull] byte[] checksum,
    [NotNull] IManagedSymbolReaderInternal internalReader,
    int index,
    DebugDataOrigin origin
  )
  {
    OriginUrl =  originUrl;
    URL = url;
    CheckSumAlgorithmId = checkSumAlgorithmId;
    Checksum = checksum;
    myInternalReader = internalReader;
    myIndex = index;
    Origin = origin;
  }

  /// <summary>
  /// An index with no entry in the reader yields an empty array, which is then cached.
  /// </summary>
  public IManagedSymbolMethod[] Methods => myMethods ?? (myMethods = myInternalReader.GetMethodsFromDocument(myIndex));
}
