/*
 * Builds an in-memory index over an unmanaged symbol reader at construction: one wrapper per
 * document, method wrappers per document, a token-to-method map with every document each token
 * appears in, and a converted-path-to-document map. After construction the dictionaries are only
 * read. Method and document wrappers call back into this reader for path conversion, document and
 * method lookups, the debug info type and the unmanaged reader itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Diagnostics;
using JetBrains.Threading;
using JetBrains.Util.Logging;
using Microsoft.DiaSymReader;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.Metadata.Utils.PE.Directories;
using JetBrains.Util;
using Mono.Debugging.Client.AppDomainsInfo;

namespace Mono.Debugging.Client.ManagedSymbols.UnmanagedSymbols {
  public class SymUnmanagedReaderImpl : IManagedSymbolReader {

    public ILogger Logger { get; } = JetBrains.Util.Logging.Logger.GetLogger<SymUnmanagedReaderImpl>();

    private readonly ISymUnmanagedReader5 myReader;

    public DebugInfoType Type { get; }
    public ModuleMetadata Matadata { get; }
    public Lazy<IManagedSymbolReader> LazyFallBackReader { get; }

    [NotNull]
    public IDebugPathConverter PathConverter { get; }

    /// <summary>
    /// Keyed by method token. Holds the wrapper created for the token's first document, plus every
    /// document the token was listed in.
    /// </summary>
    private readonly Dictionary<uint, (IManagedSymbolMethod, List<SymUnmanagedDocumentWrapper>)> myMethods;
    private readonly Dictionary<IManagedSymbolDocument, IManagedSymbolMethod[]> myDocumentToMethods;
    private readonly Dictionary<FileSystemPath, IManagedSymbolDocument> myUrlToDocument;
    private IManagedSymbolDocument[] myDocuments;

    public SymUnmanagedReaderImpl(
      [NotNull] ISymUnmanagedReader5 reader,
      [NotNull] IEnumerable<(ISymUnmanagedDocument document, string name)> documents,
      [NotNull] IDebugPathConverter pathConverter,
      [NotNull] ModuleMetadata matadata,
      DebugInfoType type,
      Lazy<IManagedSymbolReader> lazyFallBackReader) {
      myReader = reader;
      Matadata = matadata;
      Type = type;
      LazyFallBackReader = lazyFallBackReader;
      // PathConverter must be set before BuildReader, because indexing a document reads its URL,
      // which calls the converter.
      PathConverter = pathConverter;
      myMethods = new Dictionary<uint, (IManagedSymbolMethod, List<SymUnmanagedDocumentWrapper>)>();
      myDocumentToMethods = new Dictionary<IManagedSymbolDocument, IManagedSymbolMethod[]>();
      myUrlToDocument = new Dictionary<FileSystemPath, IManagedSymbolDocument>();
      BuildReader(documents);
    }

    public IManagedSymbolMethod GetMethod(uint token) {
      return myMethods.TryGetValue(token, out var tuple) ? tuple.Item1 : null;
    }

    public IManagedSymbolDocument GetDocument(FileSystemPath url) {
      return myUrlToDocument.TryGetValue(url);
    }

    public IManagedSymbolDocument[] GetDocuments() {
      // Caching is safe to keep because the URL map is filled only during construction.
      return myDocuments ?? (myDocuments = myUrlToDocument.Values.ToArray());
    }

    /// <summary>
    /// Returns default when the underlying reader does not implement T.
    /// </summary>
    public T TryGetUnmanagedReader<T>() where T : ISymUnmanagedReader {
      return myReader is T reader ? reader : default(T);
    }

    internal IManagedSymbolMethod[] GetMethodsForDocument([NotNull] IManagedSymbolDocument document) {
      return myDocumentToMethods.TryGetValue(document) ?? EmptyArray<IManagedSymbolMethod>.Instance;
    }

    internal SymUnmanagedDocumentWrapper[] GetDocumentsForMethod(uint token) {
      return myMethods.TryGetValue(token, out var tuple) ? tuple.Item2.ToArray() : EmptyArray<SymUnmanagedDocumentWrapper>.Instance;
    }
    
    public void Dispose() {
      (myReader as ISymUnmanagedDispose)?.Destroy();
    }

    /// <summary>
    /// A method listed in several documents gets a new wrapper per document for the per-document
    /// arrays. The token map keeps only the first wrapper and appends each later document to its
    /// list. Documents whose converted URLs are equal overwrite each other in the URL map, so the
    /// last one wins.
    /// </summary>
    private void BuildReader(IEnumerable<(ISymUnmanagedDocument document, string name)> documents) {
      Logger.Verbose("Start BuildReader");
      foreach (var (document, name) in documents) {
        var unmanagedDocument = new SymUnmanagedDocumentWrapper(document, name, this);
        var methods = new List<IManagedSymbolMethod>();
        foreach (var unmanagedMethod in myReader.GetMethodsInDocument(document)) {
          
          var methodWrapper = new SymUnmanagedMethodWrapper(unmanagedMethod, this);
          methods.Add(methodWrapper);

          myMethods.GetOrCreateValue(methodWrapper.Token, token => (methodWrapper, new List<SymUnmanagedDocumentWrapper>(1))).Item2.Add(unmanagedDocument);
        }

        myDocumentToMethods[unmanagedDocument] = methods.ToArray();
        myUrlToDocument[unmanagedDocument.URL] = unmanagedDocument;
      }
      Logger.Verbose("End BuildReader");
    }
  }
}
