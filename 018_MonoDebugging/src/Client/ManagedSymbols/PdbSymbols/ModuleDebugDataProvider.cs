/*
 * Looks up symbols for one module: methods by metadata token and documents by source path. Lookups
 * are first served from a set of debug-data entries held by this instance. On a miss, the data is
 * fetched on demand from the host through the shared provider, stored, and then looked up. A
 * read-write lock guards the set: scans hold the read lock and additions take the write lock. Host
 * fetches pass NotifyAboutError, which raises an error notification on the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JetBrains.Annotations;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Debug;
using JetBrains.Util;
using JetBrains.Util.Concurrency;
using Mono.Debugging.Client.Events;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.ManagedSymbols.PdbSymbols;
using Debugger.Common.PathResolution;
using Debugger.Common.Utils;
namespace Mono.Debugging.Client.ManagedSymbols.PdbSymbols
{
  public class ModuleDebugDataProvider : IModuleDebugDataProviderInternal
  {
    private readonly IDebugDataProviderInternal myProvider;
    /// <summary>
    /// Entries are deduplicated by ExtendedDebugData.EqualityComparer, so adding equal data twice
    /// keeps only one entry.
    /// </summary>
    private readonly HashSet<ExtendedDebugData> myDebugDatas = new HashSet<ExtendedDebugData>(ExtendedDebugData.EqualityComparer);
    /// <summary>
    /// Recursion is allowed, so a thread that already holds a read lock may take it again.
    /// </summary>
    private readonly ReaderWriterLockSlim myDebugDataLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
    private readonly IDebuggerSessionInternal mySession;

    public ModuleDebugDataProvider([NotNull] FileSystemPath modulePath, [NotNull] IDebugDataProviderInternal provider, [NotNull] IDebuggerSessionInternal session)
    {
      ModulePath = modulePath;
      myProvider = provider;
      mySession = session;
    }


    public IManagedSymbolReader CreateSymbolReader(bool canGetInfoFromHost)
    {
      return new Debugger.Common.ManagedSymbols.PdbSymbols.SymbolReaderWrapper(this, mySession.PathResolutionManager, canGetInfoFromHost);
    }

    public FileSystemPath ModulePath { get; }

    /// <summary>
    /// Lookup goes to the cache first, then to the host, but only when canGetInfoFromHost is true.
    /// A host result is stored before it is resolved, so later calls for it hit the cache.
    /// </summary>
    public IManagedSymbolMethod GetMethod(uint token, bool canGetInfoFromHost)
    {
      var method = TryGetMethodFromCache(token);
      if (method != null)
        return method;

      if (!canGetInfoFromHost)
        return null;

      var data = TryGetDebugDataFromHost(token);
      if (data == null)
        return null;

      AddDebugData(data);

      return TryGetManagedMethod(data, new MetadataToken(token));
    }

    /// <summary>
    /// Follows the same three steps as GetMethod, keyed by the user path.
    /// </summary>
    public IManagedSymbolDocument GetDocument(IUserDebugPath url, bool canGetInfoFromHost)
    {
      var document = TryGetDocumentFromCache(url);
      if (document != null)
        return document;

      if (!canGetInfoFromHost)
        return null;

      var data = TryGetDebugDataFromHost(url);
      if (data == null)
        return null;

      AddDebugData(data);

      return TryGetManagedDocument(data, url);
    }

    public void AddDebugData(ExtendedDebugData data)
    {
      using (myDebugDataLock.UsingWriteLock())
        myDebugDatas.Add(data);
    }

    private IManagedSymbolMethod TryGetMethodFromCache(uint token)
    {
      var metadataToken = new MetadataToken(token);

      using (myDebugDataLock.UsingReadLock())
        return myDebugDatas.Select(data => TryGetManagedMethod(data, metadataToken)).FirstNotNull();
    }

    private IManagedSymbolMethod TryGetManagedMethod([NotNull] ExtendedDebugData data, MetadataToken token)
    {
      var debugMethod = data.DebugData.TryGetMethod(token);
      if (debugMethod == null)
        return null;

      return new ManagedPdbSymbolMethod(debugMethod, myProvider.GetInternalReader(data));
    }

    private IManagedSymbolDocument TryGetDocumentFromCache(IUserDebugPath url)
    {
      using (myDebugDataLock.UsingReadLock())
      {
        foreach (var data in myDebugDatas)
        {
          var document = TryGetManagedDocument(data, url);
          if (document != null)
            return document;
        }
      }

      // A second cache on the shared provider sits between this module's entries and the host, and
      // a hit there is copied into this set. The read lock is released first because AddDebugData
      // takes the write lock, and ReaderWriterLockSlim does not let a read lock be upgraded to a
      // write lock.
      var cachedData = myProvider.GetDebugDataForDocumentFromCache(url);
      if (cachedData == null)
        return null;

      AddDebugData(cachedData);

      return TryGetManagedDocument(cachedData, url);
    }

    private IManagedSymbolDocument TryGetManagedDocument(ExtendedDebugData data, IUserDebugPath userPath)
    {
      var debugData = data.DebugData;
      // Documents are matched by the path string of the user path.
      var debugDocument = debugData.TryGetDocument(userPath.Path);
      if (debugDocument == null)
        return null;

      return DebugDataUtil.ToManagedPdbDocument(debugDocument, myProvider.GetInternalReader(data), data.Origin);
    }

    private ExtendedDebugData TryGetDebugDataFromHost(uint token)
    {
      var task = myProvider.GetTypeDebugInfoForToken(ModulePath, token);
      return task.GetTaskResult(NotifyAboutError);
    }

    private ExtendedDebugData TryGetDebugDataFromHost([NotNull] IUserDebugPath userPath)
    {
      var task = myProvider.GetTypeDebugInfoForDocument(userPath);
      return task.GetTaskResult(NotifyAboutError);
    }

    /// <summary>
    /// The exception is not passed on; only a fixed error notification is raised.
    /// </summary>
    private void NotifyAboutError(Exception ex)
    {
      mySession.RaiseTargetNotificationSent("Could not get symbols", NotificationType.Error, NotificationSubject.Default);
    }
  }
}
