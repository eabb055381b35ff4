/*
 * Wraps an ISymUnmanagedReader5 as a managed symbol reader, handing out method wrappers by token
 * and document wrappers by name from concurrent caches, plus the documents of each method keyed by
 * token. TryCreate refuses a reader that lists no documents. When reading a method's documents
 * fails, the lazily created fallback reader answers instead. Dispose destroys the native reader
 * where it supports that and empties the three dictionaries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Metadata.Utils.PE.Directories;
using JetBrains.Util;
using Microsoft.DiaSymReader;
using Debugger.Common.PathResolution;
using Debugger.Common.Utils;

namespace Debugger.Common.ManagedSymbols.UnmangedSymbols
{
  public class SymUnmanagedReaderImpl : ManagedSymbolReaderBase
  {
    private readonly ISymUnmanagedReader5 myReader;
    /// <summary>
    /// Created only on first use, when reading a method's documents fails.
    /// </summary>
    private readonly Lazy<IManagedSymbolReader> myLazyFallBackReader;

    private IManagedSymbolDocument[] myDocuments;

    private readonly ConcurrentDictionary<uint, IManagedSymbolDocument[]> myDocumentsInMethods;
    private readonly ConcurrentDictionary<string, SymUnmanagedDocumentWrapper> myNameToDocuments;
    private readonly ConcurrentDictionary<uint, SymUnmanagedMethodWrapper> myTokenToMethod;

    public DebugInfoType Type { get; }
    [NotNull]
    public IPathResolutionManager PathResolutionManager { get; }

    public SymUnmanagedReaderImpl(
      ILogger logger,
      [NotNull] ISymUnmanagedReader5 reader,
      [NotNull] IEnumerable<string> documents,
      [NotNull] IPathResolutionManager pathConverter,
      DebugInfoType type,
      Lazy<IManagedSymbolReader> lazyFallBackReader)
      : base(logger, documents, pathConverter)
    {
      myReader = reader;
      Type = type;
      myLazyFallBackReader = lazyFallBackReader;
      PathResolutionManager = pathConverter;

      myDocumentsInMethods = new ConcurrentDictionary<uint, IManagedSymbolDocument[]>();
      myNameToDocuments = new ConcurrentDictionary<string, SymUnmanagedDocumentWrapper>();
      myTokenToMethod= new ConcurrentDictionary<uint, SymUnmanagedMethodWrapper>();
    }

    public static SymUnmanagedReaderImpl TryCreate(
      ILogger logger,
      [NotNull] ISymUnmanagedReader5 reader,
      [NotNull] IPathResolutionManager converter,
      DebugInfoType type,
      [NotNull] Lazy<IManagedSymbolReader> fallBackReader)
    {
      var documents = reader.GetDocuments().Select(document => document.GetName()).ToArray();
      if (documents.IsEmpty())
        return null;

      return new SymUnmanagedReaderImpl(logger, reader, documents, converter, type, fallBackReader);
    }

    protected override IManagedSymbolDocument GetDocumentImpl(FileSystemPath url)
    {
      // Uses the origin path from TryGetOriginPath when there is one, otherwise the local full
      // path, as the key for the name lookup.
      var path = TryGetOriginPath(url) ?? url.FullPath;
      return GetManagedDocument(path);
    }

    public override IManagedSymbolMethod GetMethod(uint token)
    {
      // A null wrapper, from a missing method or a caught exception, is stored as well, so that
      // token is not asked of the native reader again until Dispose clears the cache. Under
      // contention the factory may run more than once, but one value wins.
      return myTokenToMethod.GetOrAdd(token, t =>
      {
        try
        {
          var method = myReader.GetMethod((int)token);
          return method != null ? new SymUnmanagedMethodWrapper(method, this) : null;
        }
        catch (Exception e)
        {
          Logger.Error(e, $"Failed to get method for token: {token}");
          return null;
        }
      });
    }

    /// <summary>
    /// Builds wrappers directly rather than through the name cache, and keeps the array after the
    /// first call.
    /// </summary>
    public override IReadOnlyList<IManagedSymbolDocument> GetDocuments() =>
      myDocuments ?? (myDocuments = myReader.GetDocuments().Select(x => new SymUnmanagedDocumentWrapper(x, this)).ToArray());
    
    public override T TryGetUnmanagedReader<T>() =>
      myReader is T reader ? reader : default(T);

    public override void Dispose()
    {
      (myReader as ISymUnmanagedDispose)?.Destroy();
      
      myDocumentsInMethods.Clear();
      myNameToDocuments.Clear();
      myTokenToMethod.Clear();

      base.Dispose();
    }

    /// <summary>
    /// Reading Value creates the fallback reader on the first call; the result may be null.
    /// </summary>
    [CanBeNull]
    internal IManagedSymbolReader TryGetFallBackReader() => myLazyFallBackReader.Value;

    internal IManagedSymbolMethod[] GetMethodsForDocument([NotNull] ISymUnmanagedDocument document)
    {
      // Creates new method wrappers each time, separate from the token cache used by GetMethod.
      return myReader.GetMethodsInDocument(document).Select(x => new SymUnmanagedMethodWrapper(x, this)).ToArray();
    }

    internal IManagedSymbolDocument[] GetDocumentsForMethod(uint token)
    {
      return myDocumentsInMethods.GetOrAdd(token, ReadDocumentsForMethod);
    }

    internal SymUnmanagedDocumentWrapper GetManagedDocument(string name)
    {
      // Failures are logged and cached as null under the name, like method lookups.
      return myNameToDocuments.GetOrAdd(name, url =>
      {
        try
        {
          var document = myReader.GetDocument(name);
          return document != null ? new SymUnmanagedDocumentWrapper(document, this) : null;
        }
        catch (Exception ex)
        {
          Logger.Error(ex, $"Failed to get documents for name: {name}");
          return null;
        }
      });
    }

    internal SymUnmanagedDocumentWrapper GetManagedDocument(ISymUnmanagedDocument document)
    {
      var name = document.GetName();
      // Keyed by the document's own name, so a document reached from a method and one found by
      // path share one wrapper.
      return myNameToDocuments.GetOrAdd(name, url =>
      {
        if (document == null)
          return null;

        return new SymUnmanagedDocumentWrapper(document, this);
      });
    }

    private IManagedSymbolDocument[] ReadDocumentsForMethod(uint token)
    {
      // Handed to GetDocumentsForMethodWithRetrying and reported in the failure log.
      const int retryingCount = 10;
      try
      {
        var method = myReader.GetMethod((int)token);
        return method.GetDocumentsForMethodWithRetrying(retryingCount).Select(GetManagedDocument).ToArray();
      }
      catch (Exception e)
      {
        Logger.Error(e, $"Failed to get documents for method: {token}. {nameof(retryingCount)}={retryingCount}. Use fallback reader");

        // Whatever this path returns, the fallback's documents or an empty array, is cached per
        // token by GetDocumentsForMethod just like a normal result.
        var fallBackReader = TryGetFallBackReader();
        if (fallBackReader is null)
        {
          Logger.Error("Fallback reader is null");
          return EmptyArray<IManagedSymbolDocument>.Instance;
        }

        return fallBackReader.GetMethod(token)?.Documents.ToArray() ?? EmptyArray<IManagedSymbolDocument>.Instance;
      }
    }
  }
}
