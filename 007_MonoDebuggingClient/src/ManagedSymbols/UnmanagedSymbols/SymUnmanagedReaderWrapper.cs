/*
 * Exposes a lazily built SymUnmanagedReaderImpl through the managed symbol reader base class,
 * answering every query with an empty result when the lazy value is null. Create reads the
 * document list up front and declines to build a wrapper when there are no documents.
 */
using System;
using System.Linq;
using Microsoft.DiaSymReader;
using JetBrains.Annotations;
using JetBrains.Metadata.Utils.PE.Directories;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Mono.Debugging.Client.AppDomainsInfo;

namespace Mono.Debugging.Client.ManagedSymbols.UnmanagedSymbols {
  public partial class SymUnmanagedReaderWrapper : ManagedSymbolReaderBase {

    private readonly Lazy<SymUnmanagedReaderImpl> myLazyReader;
    private readonly ILogger myLogger;

    protected override ILogger Logger => myLogger;

    [CanBeNull]
    public static SymUnmanagedReaderWrapper Create([NotNull] ISymUnmanagedReader5 reader, [CanBeNull] IDebugPathConverter converter,
                                                   [NotNull] ModuleMetadata metadata, DebugInfoType type, [NotNull] Lazy<IManagedSymbolReader> fallBackReader) {
      // Document names are read once here and passed on with each document, so the index does not
      // query them again.
      var documents = reader.GetDocuments().Select(document => (document, document.GetName())).ToArray();
      // With no documents there is nothing to index, so callers get null instead of a reader.
      if (documents.IsEmpty()) {
        return null;
      }

      return new SymUnmanagedReaderWrapper(reader, documents, converter, metadata, type, fallBackReader);
    }

    public override IManagedSymbolMethod GetMethod(uint token) {
      return myLazyReader.Value?.GetMethod(token);
    }

    /// <summary>
    /// Unlike the other lookups, a null lazy reader here is logged as an error before null is
    /// returned.
    /// </summary>
    protected override IManagedSymbolDocument GetDocumentImpl(FileSystemPath url) {
      var reader = myLazyReader.Value;

      if (reader == null) {
        myLogger.Error("Lazy reader is null");
        return null;
      }
      return reader.GetDocument(url);
    }

    public override IManagedSymbolDocument[] GetDocuments() {
      var reader = myLazyReader.Value;
      if (reader == null) {
        return EmptyArray<IManagedSymbolDocument>.Instance;
      }
      return reader.GetDocuments();
    }

    public override T TryGetUnmanagedReader<T>() {
      var reader = myLazyReader.Value;
      if (reader == null) {
        return default(T);
      }

      return reader.TryGetUnmanagedReader<T>();
    }

    /// <summary>
    /// Checking IsValueCreated avoids building the index just to dispose it.
    /// </summary>
    public override void Dispose() {
      base.Dispose();
      if (myLazyReader.IsValueCreated) {
        myLazyReader.Value?.Dispose();
      }
    }
  }
}
