/*
 * Presents a document from an unmanaged symbol reader as a managed symbol document. Name,
 * translated URL, method list, checksum and checksum algorithm are each fetched on first access
 * and cached in a field. A checksum or algorithm passed to the constructor means the underlying
 * document is not asked for it. URL translation and method wrapping go through the owning reader.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Metadata.Debug;
using JetBrains.Util;
using Microsoft.DiaSymReader;

namespace Debugger.Common.ManagedSymbols.UnmangedSymbols
{
  public class SymUnmanagedDocumentWrapper : IManagedSymbolDocument
  {
    private readonly ISymUnmanagedDocument myDocument;
    private readonly SymUnmanagedReaderImpl myReader;
    private string myName;
    private IManagedSymbolUrl myTranslatedUrl;
    private IManagedSymbolMethod[] myMethods;
    private byte[] myChecksum;
    private Guid? myAlgorithm;

    public SymUnmanagedDocumentWrapper(
      [NotNull] ISymUnmanagedDocument document,
      [NotNull] SymUnmanagedReaderImpl reader,
      byte[] checksum = null,
      Guid? algorithm = null)
    {
      myDocument = document;
      myReader = reader;
      myChecksum = checksum;
      myAlgorithm = algorithm;
    }

    private string OriginUrl => myName ?? (myName = myDocument.GetName());

    /// <summary>
    /// The reader's path resolution maps the name stored in the symbols to a local path.
    /// </summary>
    public IManagedSymbolUrl Url => myTranslatedUrl ?? (myTranslatedUrl = myReader.PathResolutionManager.ToManagedSymbolUrl(new SymbolUrl(OriginUrl)));

    public DebugDataOrigin Origin => DebugDataOrigin.NONE;

    public IReadOnlyList<IManagedSymbolMethod> Methods => myMethods ?? (myMethods = myReader.GetMethodsForDocument(myDocument));

    public byte[] Checksum => myChecksum ?? (myChecksum = myDocument.GetChecksum());

    /// <summary>
    /// The nullable field records whether the id was fetched, so it is read once even when it comes
    /// back as Guid.Empty, the value GetCheckSumAlgorithmId starts from.
    /// </summary>
    public Guid CheckSumAlgorithmId => myAlgorithm ?? (myAlgorithm = GetCheckSumAlgorithmId()).Value;

    private Guid GetCheckSumAlgorithmId()
    {
      var result = Guid.Empty;
      myDocument.GetChecksumAlgorithmId(ref result);
      return result;
    }
  }
}
