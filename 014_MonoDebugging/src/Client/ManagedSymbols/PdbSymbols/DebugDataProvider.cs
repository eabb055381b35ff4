/*
 * Session component that gets PDB debug data from a type debug info provider and caches it three
 * ways: by document path, as one module provider per MVID, and as one symbol reader per debug data
 * set. Host requests return tasks routed through ContinueWithUpdateCache, which fills the document
 * cache and the module provider before completing the task it hands out. Document lookups try the
 * cache first and ask the host only when allowed, blocking for its answer. Each cache has its own
 * reader-writer lock, and providers and readers are created by checking under the read lock, then
 * again under the write lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using JetBrains.Metadata.Debug;
using JetBrains.Metadata.Utils.PE.Directories;
using JetBrains.Util;
using JetBrains.Util.Concurrency;
using JetBrains.Util.Threading;
using Mono.Debugging.Autofac;
using Mono.Debugging.Utils;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.ManagedSymbols.PdbSymbols;
using Debugger.Common.PathResolution;
using Debugger.Common.Utils;

namespace Mono.Debugging.Client.ManagedSymbols.PdbSymbols
{
  [DebuggerSessionComponent]
  public class DebugDataProvider : IDebugDataProviderInternal, IDebugDataProvider
  {
    [NotNull]
    public ILogger Logger { get; }
    
    /// <summary>
    /// Maps document paths to the debug data describing them; filled only by AddDocumentsToCache.
    /// </summary>
    [NotNull]
    private readonly Dictionary<FileSystemPath, ExtendedDebugData> myDocumentDebugData = new Dictionary<FileSystemPath, ExtendedDebugData>();
    
    /// <summary>
    /// Guards myModuleDebugData; the recursive policy lets a thread that holds it take it again.
    /// </summary>
    [NotNull]
    private readonly ReaderWriterLockSlim myModuleProviderLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
    
    /// <summary>
    /// Guards myDocumentDebugData.
    /// </summary>
    [NotNull]
    private readonly ReaderWriterLockSlim myDocumentDebugDataLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
    
    /// <summary>
    /// Guards myReaders.
    /// </summary>
    [NotNull]
    private readonly ReaderWriterLockSlim myReaderLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
    
    [NotNull]
    private readonly ITypeDebugInfoProvider myProvider;
    
    /// <summary>
    /// One provider per module MVID; the provider created on the first request for an MVID keeps
    /// serving later ones.
    /// </summary>
    [NotNull]
    private readonly Dictionary<Guid, IModuleDebugDataProviderInternal> myModuleDebugData;
    
    /// <summary>
    /// Uses ExtendedDebugData's own comparer, so equal data sets share one reader.
    /// </summary>
    [NotNull]
    private readonly Dictionary<ExtendedDebugData, IManagedPdbSymbolReaderInternal> myReaders;
    
    [NotNull]
    private readonly IDebuggerSessionInternal mySession;

    /// <summary>
    /// Filled on first use by GetDebugDataCacheDirectory.
    /// </summary>
    [CanBeNull]
    private FileSystemPath myDebugDataCacheDirectory;

    public DebugDataProvider([NotNull] ILogger logger, [NotNull] ITypeDebugInfoProvider provider, [NotNull] IDebuggerSessionInternal session)
    {
      Logger = logger;
      myProvider = provider;
      myModuleDebugData = new Dictionary<Guid, IModuleDebugDataProviderInternal>();
      myReaders = new Dictionary<ExtendedDebugData, IManagedPdbSymbolReaderInternal>(ExtendedDebugData.EqualityComparer);

      mySession = session;
    }

    [CanBeNull]
    public IManagedSymbolReader GetSymbolReader([NotNull] FileSystemPath modulePath, Guid mvid, bool canGetInfoFromHost)
    {
      // File path could be empty if modules were loaded from non-specific source like memory stream. 
      // In this case we should not even try to resolve module by its MVID
      if (modulePath.IsNullOrEmpty() || !modulePath.IsAbsolute || !modulePath.IsValidOnCurrentOS)
        return null;

      // Keyed by MVID only, so a later call with another path but the same MVID reuses the
      // existing provider.
      var moduleDebugData = GetModuleDebugDataProvider(modulePath, mvid);
      return moduleDebugData.CreateSymbolReader(canGetInfoFromHost);
    }

    [CanBeNull]
    public FileSystemPath TryGetModulePath(Guid mvid)
    {
      // This reads the module table under the module provider lock, which also guards writes to it.
      using (myModuleProviderLock.UsingReadLock())
        return myModuleDebugData.TryGetValue(mvid, out var result) ? result.ModulePath : null;
    }

    private void AssertNgenPath([NotNull] FileSystemPath modulePath)
    {
      // Only logs; the path is neither changed nor rejected.
      if (modulePath.FullPath.Contains(".ni.dll") || modulePath.FullPath.Contains(".ni.exe"))
        Logger.Error($"Use non-Ngen file name {modulePath.FullPath}");
    }

    [CanBeNull]
    public Tuple<IManagedSymbolDocument, Guid> GetDocumentAndMvid(IUserDebugPath url, bool canGetInfoFromHost)
    {
      // The document cache is consulted first and needs no host access.
      var extData = GetDebugDataForDocumentFromCache(url);
      if (extData != null)
        return TryGetManagedDocumentAndMvid(url, extData);

      // try get document from host only if it's allowed
      if (!canGetInfoFromHost)
        return null;

      var documentAndMvidTask = GetTypeDebugInfoForDocument(url);

      // Blocks until the host answers; faults are dropped by the empty handler and yield null.
      var debugData = documentAndMvidTask.GetTaskResult(e => { });
      if (debugData == null)
        return null;

      return TryGetManagedDocumentAndMvid(url, debugData);
    }

    [NotNull, ItemNotNull]
    public Tuple<IManagedSymbolDocument, Guid>[] GetCachedDocumentsAndMvids()
    {
      using (myDocumentDebugDataLock.UsingReadLock())
      {
        var documents = new List<Tuple<IManagedSymbolDocument, Guid>>();
        // Each document wrapper gets the shared reader of its data set; the reader lock is taken
        // while the document read lock is held.
        foreach (var extDebugData in myDocumentDebugData.Values)
        {
          var data = extDebugData;
          documents.AddRange(data.DebugData.Documents.Select(
            document =>
            {
              var managedPdbDocument = DebugDataUtil.ToManagedPdbDocument(document, GetInternalReader(data), data.Origin);
              return Tuple.Create((IManagedSymbolDocument)managedPdbDocument, data.Mvid);
            }));
        }

        return documents.ToArray();
      }
    }

    [NotNull]
    public Task<ExtendedDebugData> GetTypeDebugInfoForToken(FileSystemPath modulePath, uint token)
    {
      var debugDataTask = myProvider.GetTypeDebugInfoFromToken(modulePath, token);
      // Routed through the cache update, so the result is cached before the returned task
      // completes.
      return ContinueWithUpdateCache(debugDataTask);
    }

    [NotNull]
    public Task<ExtendedDebugData> GetTypeDebugInfoForDocument(IUserDebugPath documentPath)
    {
      var debugDataTask = myProvider.GetTypeDebugInfoFromDocument(FileSystemPath.TryParse(documentPath.Path));
      return ContinueWithUpdateCache(debugDataTask);
    }

    [CanBeNull]
    public ExtendedDebugData GetDebugDataForDocumentFromCache([NotNull] IUserDebugPath url)
    {
      using (myDocumentDebugDataLock.UsingReadLock())
        return myDocumentDebugData.TryGetValue(FileSystemPath.TryParse(url.Path), out var extDebugData) ? extDebugData : null;
    }
    
    [NotNull]
    public IManagedPdbSymbolReaderInternal GetInternalReader([NotNull] ExtendedDebugData data)
    {
      // Read lock for the common hit; on a miss the write lock is taken and the map checked again,
      // so two threads racing on the same data never create two readers.
      using (myReaderLock.UsingReadLock())
      {
        if (myReaders.TryGetValue(data, out var reader))
          return reader;
      }
      using (myReaderLock.UsingWriteLock())
      {
        if (myReaders.TryGetValue(data, out var reader))
          return reader;
        var newReader = new ManagedPdbSymbolReader(data.DebugData, data.Origin, DebugInfoType.CV, mySession.PathResolutionManager);       
        myReaders[data] = newReader;
        return newReader;
      }
    }

    public bool DocumentFromDebugDataCache(FileSystemPath documentPath)
    {
      return true;
    }

    [NotNull]
    private FileSystemPath GetDebugDataCacheDirectory()
    {
      // Asks the provider on first use and reuses any non-null answer.
      return myDebugDataCacheDirectory ?? (myDebugDataCacheDirectory = myProvider.GetDebugDataDirectoryCache());
    }
    
    [NotNull]
    private IModuleDebugDataProviderInternal GetModuleDebugDataProvider(FileSystemPath modulePath, Guid mvid)
    {      
      // Same read-then-recheck-under-write pattern as GetInternalReader, creating at most one
      // provider per MVID.
      using (myModuleProviderLock.UsingReadLock())
      {
        if (myModuleDebugData.TryGetValue(mvid, out var moduleData))
          return moduleData;
      }
      using (myModuleProviderLock.UsingWriteLock())
      {
        if (myModuleDebugData.TryGetValue(mvid, out var moduleData))
          return moduleData;
        var newData = new ModuleDebugDataProvider(modulePath, this, mySession);
        myModuleDebugData[mvid] = newData;
        return newData;
      }
    }
    
    [NotNull]
    private Task<ExtendedDebugData> ContinueWithUpdateCache([NotNull] Task<ExtendedDebugData> task)
    {
      // The returned task completes only after the caches are updated, not when the host task
      // does.
      var completionSource = new TaskCompletionSource<ExtendedDebugData>();
      task.ContinueWith(t =>
      {
        try
        {
          if (t.IsProcessCancelled())
          {
            completionSource.SetCanceled();
            return;
          }

          if (t.IsFaulted)
          {
            completionSource.SetException(t.Exception);
            return;
          }

          var extData = t.Result;
          // A null result means no data for the request and is reported as cancellation.
          if (extData == null)
          {
            // data cannot be resolved from dll's pdb
            completionSource.SetCanceled();
            return;
          }
          
          // Documents are cached before the module provider receives the data, and the result is
          // set last.
          AddDocumentsToCache(extData);
          var dataProvider = GetModuleDebugDataProvider(extData.AssemblyPath, extData.Mvid);
          dataProvider.AddDebugData(extData);
          completionSource.SetResult(extData);
        }
        catch (Exception e)
        {
          // Any failure while updating caches is logged and faults the returned task instead of
          // leaving it pending.
          Logger.Error(e);
          completionSource.SetException(e);
        }
      });
      return completionSource.Task;
    }

    private void AddDocumentsToCache([CanBeNull] ExtendedDebugData extData)
    {
      if (extData == null)
        return;
      
      using (myDocumentDebugDataLock.UsingWriteLock())
      {
        var dbgData = extData.DebugData;
        foreach (var document in dbgData.Documents)
          myDocumentDebugData[FileSystemPath.TryParse(document.URL)] = extData;
      }
    }

    [CanBeNull]
    private Tuple<IManagedSymbolDocument, Guid> TryGetManagedDocumentAndMvid([NotNull] IUserDebugPath url, [NotNull] ExtendedDebugData extData)
    {
      var dbgData = extData.DebugData;
      var doc = dbgData.TryGetDocument(url.Path);
      // Null when the data set has no document for this path.
      if (doc == null)
        return null;

      var managedPdbDocument = DebugDataUtil.ToManagedPdbDocument(doc, GetInternalReader(extData), extData.Origin);
      return Tuple.Create((IManagedSymbolDocument)managedPdbDocument, extData.Mvid);
    }
  }
}
