/*
 * Serves symbol data from a loaded Mono symbol file. Methods are looked up by metadata token and
 * documents by source index or by path. The methods of each document come from a map built in one
 * pass over all methods. Method and document wrappers are created anew on each lookup, except the
 * full document list, which is built once. The reader is disposed when the given lifetime
 * terminates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JetBrains.Annotations;
using JetBrains.Util;
using JetBrains.Util.Concurrency;
using JetBrains.Util.Logging;
using Mono.CompilerServices.SymbolWriter;
using Debugger.Common.PathResolution;
using Debugger.Common.SymReaders;
using Debugger.Common.ManagedSymbols;

namespace Mono.Debugging.Soft.MdbSymbols
{
  public class ManagedMdbSymbolReader : ManagedSymbolReaderBase, IManagedSymbolReaderInternal
  {
    private readonly MonoSymbolFile myMdb;
    private IReadOnlyList<IManagedSymbolDocument> myDocuments;
    private readonly ILogger myLogger = JetBrains.Util.Logger.GetLogger<ManagedMdbSymbolReader>();

    private readonly Dictionary<int, List<IManagedSymbolMethod>> myDocumentToMethods =
      new Dictionary<int, List<IManagedSymbolMethod>>();

    private readonly ReaderWriterLockSlim myReaderLock =
      new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

    public
      ManagedMdbSymbolReader([NotNull] MonoSymbolFile mdb, [NotNull] IPathResolutionManager converter, Lifetime lifetime,
        [NotNull] ILogger logger, [CanBeNull] IMetadataImportHolder metadataImportHolder)
      : base(logger, mdb.Sources.Select(x => x.FileName), converter)
    {
      myMdb = mdb;
      PathResolutionManager = converter;
      // Registering with the lifetime makes its termination call Dispose, which releases the
      // symbol file and the lock.
      lifetime.OnTermination(this);
    }

    public override IManagedSymbolMethod GetMethod(uint token)
    {
      var methodByToken = myMdb.GetMethodByToken((int) token);
      if (methodByToken == null)
        return null;
      return new ManagedMdbSymbolMethod(methodByToken, this);
    }

    protected override IManagedSymbolDocument GetDocumentImpl(FileSystemPath url)
    {
      var sourceIndex = myMdb.FindSource(url.FullPath);
      if (sourceIndex == -1)
        return null;
      // FindSource reports -1 for an unknown path. Any other result is shifted up by one before
      // GetDocument, so position 0 asks for index 1.
      return GetDocument(sourceIndex+1);
    }

    public override IReadOnlyList<IManagedSymbolDocument> GetDocuments() =>
      myDocuments ??= myMdb.Sources.Select(x => (IManagedSymbolDocument) new ManagedMdbSymbolDocument(x, this))
        .ToArray();

    public override T TryGetUnmanagedReader<T>() => default;

    public IManagedSymbolDocument GetDocument(int index)
    {
      var sourceFile = myMdb.GetSourceFile(index);
      if (sourceFile == null)
        return null;
      return new ManagedMdbSymbolDocument(sourceFile, this);
    }

    /// <summary>
    /// A hit under the read lock returns a copy of the cached list. A miss takes the write lock and
    /// rebuilds the whole map, so a document with no methods causes a rebuild on every call and
    /// gets an empty array.
    /// </summary>
    public IManagedSymbolMethod[] GetMethodsFromDocument(int index)
    {
      using (myReaderLock.UsingReadLock())
      {
        if (myDocumentToMethods.TryGetValue(index, out var methods))
          return methods.ToArray();
      }

      using (myReaderLock.UsingWriteLock())
      {
        BuildMyDocumentToMethods();

        return myDocumentToMethods.TryGetValue(index, out var methods)
          ? methods.ToArray() : EmptyArray<IManagedSymbolMethod>.Instance;
      }
    }

    public IPathResolutionManager PathResolutionManager { get; }

    private void BuildMyDocumentToMethods()
    {
      // The map is cleared first so that a rebuild never duplicates methods. Methods whose source
      // file the reader cannot resolve are left out.
      myDocumentToMethods.Clear();
      foreach (var method in myMdb.Methods)
      {
        var documentIndex = method.CompileUnit.SourceFile.Index;
        var document      = GetDocument(documentIndex);
        if (document == null)
          continue;
        if (!myDocumentToMethods.TryGetValue(documentIndex, out var documentMethods))
        {
          documentMethods = new List<IManagedSymbolMethod>();
          myDocumentToMethods[documentIndex] = documentMethods;
        }

        documentMethods.Add(new ManagedMdbSymbolMethod(method, this));
      }
    }

    public override void Dispose()
    {
      base.Dispose();
      myMdb?.Dispose();
      myReaderLock?.Dispose();
    }
  }
}
