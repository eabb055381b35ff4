/*
 * Wraps one unmanaged symbol document for the managed symbol API, fetching its converted path,
 * methods, checksum and checksum algorithm on first use and caching each. The methods come from
 * the owning reader's document index, and the path goes through that reader's path converter.
 */
using Microsoft.DiaSymReader;
using JetBrains.Annotations;
using JetBrains.Metadata.Debug;
using JetBrains.Util;
using System;

namespace Mono.Debugging.Client.ManagedSymbols.UnmanagedSymbols {
  public class SymUnmanagedDocumentWrapper : IManagedSymbolDocument {
    
    private readonly ISymUnmanagedDocument myDocument;
    private readonly SymUnmanagedReaderImpl myReader;
    private FileSystemPath myTranslatedUrl;
    private IManagedSymbolMethod[] myMethods;
    private byte[] myChecksum;
    private Guid? myAlgorithm;

    public SymUnmanagedDocumentWrapper([NotNull] ISymUnmanagedDocument document, [NotNull] string name, [NotNull]SymUnmanagedReaderImpl reader, byte[] checksum = null, Guid? algorithm = null) {
      myDocument = document;
      Name = name;
      myReader = reader;
      myChecksum = checksum;
      myAlgorithm = algorithm;
    }

    public string Name { get; }

    /// <summary>
    /// The converter is applied once, and the result is cached.
    /// </summary>
    public FileSystemPath URL => myTranslatedUrl ?? (myTranslatedUrl = myReader.PathConverter.Convert(Name));
    public DebugDataOrigin Origin => DebugDataOrigin.MANAGED;
    public IManagedSymbolMethod[] Methods => myMethods ?? (myMethods = myReader.GetMethodsForDocument(this));

    /// <summary>
    /// A checksum passed to the constructor is used as-is. Otherwise it is read from the unmanaged
    /// document on the first call.
    /// </summary>
    public byte[] Checksum => myChecksum ?? (myChecksum = myDocument.GetChecksum());
    public Guid CheckSumAlgorithmId => myAlgorithm ?? (myAlgorithm = GetCheckSumAlgorithmId()).Value;
    /// <summary>
    /// Starts from Guid.Empty and lets the unmanaged call fill it in. If the call leaves it
    /// untouched, Guid.Empty is what gets cached.
    /// </summary>
    private Guid GetCheckSumAlgorithmId() {
      var algorithmId = Guid.Empty;
      myDocument.GetChecksumAlgorithmId(ref algorithmId);
      return algorithmId;
    }
  }
}
