/*
 * Caches debug data for one module and answers method and document lookups from it. Each lookup
 * searches the module's own data first, then, for documents, the provider's shared cache, and
 * finally asks the host when the caller allows it; any data fetched is added to the set, so later
 * lookups find it there. The set is read under a read lock and extended under a write lock, and
 * every lookup builds fresh wrappers from the raw data.
 */
using JetBrains.Annotations;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Debug;
using JetBrains.Util;
using JetBrains.Util.Concurrency;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Mono.Debugging.Client.Events;
using Mono.Debugging.Utils;
using System.Threading.Tasks;

namespace Mono.Debugging.Client.ManagedSymbols.PdbSymbols
{
  public class ModuleDebugDataProvider : IModuleDebugDataProviderInternal
  {
    [NotNull]
    public FileSystemPath ModulePath { get; }

    [NotNull]
    private readonly IDebugDataProviderInternal myProvider;

    [NotNull]
    private readonly IDebuggerSessionInternal mySession;

    /// <summary>
    /// The comparer keeps equal debug data from being stored twice when it is fetched again.
    /// </summary>
    [NotNull]
    private readonly HashSet<ExtendedDebugData> myDebugDatas = new HashSet<ExtendedDebugData>(ExtendedDebugData.EqualityComparer);

    [NotNull]
    private readonly ReaderWriterLockSlim myDebugDataLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

    public ModuleDebugDataProvider([NotNull] FileSystemPath modulePath, [NotNull] IDebugDataProviderInternal provider, [NotNull] IDebuggerSessionInternal session)
    {
      ModulePath = modulePath;
      myProvider = provider;
      mySession = session;
    }

    public IManagedSymbolReader CreateSymbolReader(bool canGetInfoFromHost)
    {
      return new SymbolReaderWrapper(this, canGetInfoFromHost);
    }

    public IManagedSymbolMethod GetMethod(uint token, bool canGetInfoFromHost)
    {
      var fromCache = TryGetMethodFromCache(token);
      if (fromCache != null)
        return fromCache;
      if (!canGetInfoFromHost)
        return null;
      var data = TryGetDebugDataFromHost(token);
      if (data == null)
        return null;
      AddDebugData(data);
      // Data is cached before the lookup, so it stays even when it lacks the token and null is
      // returned.
      return TryGetManagedMethod(data, new MetadataToken(token));
    }

    public IManagedSymbolDocument GetDocument(FileSystemPath url, bool canGetInfoFromHost)
    {
      var fromCache = TryGetDocumentFromCache(url);
      if (fromCache != null)
        return fromCache;
      if (!canGetInfoFromHost)
        return null;
      var data = TryGetDebugDataFromHost(url);
      if (data == null)
        return null;
      AddDebugData(data);
      return TryGetManagedDocument(data, url);
    }

    public IManagedSymbolDocument[] GetDocuments()
    {
      // Enumerating documents is not supported; callers must look documents up by path.
      throw new NotSupportedException();
    }

    public void AddDebugData(ExtendedDebugData data)
    {
      using (this.myDebugDataLock.UsingWriteLock())
        myDebugDatas.Add(data);
    }

    private IManagedSymbolMethod TryGetMethodFromCache(uint token)
    {
      var metadataToken = new MetadataToken(token);
      using (this.myDebugDataLock.UsingReadLock())
      {
        // The first set entry that has the token wins; with several candidates the winner follows
        // the set's enumeration order.
        return myDebugDatas.Select(data => TryGetManagedMethod(data, metadataToken)).FirstNotNull();
      }
    }

    private IManagedSymbolMethod TryGetManagedMethod([NotNull] ExtendedDebugData data, MetadataToken token)
    {
      var debugMethod = data.DebugData.TryGetMethod(token);
      return debugMethod == null
        ? null
        : new ManagedPdbSymbolMethod(debugMethod, myProvider.GetInternalReader(data));
    }

    private IManagedSymbolDocument TryGetDocumentFromCache(FileSystemPath url)
    {
      using (this.myDebugDataLock.UsingReadLock())
      {
        foreach (var data in myDebugDatas)
        {
          var res = TryGetManagedDocument(data, url);
          if (res != null)
            return res;
        }
      }

      // The read lock is released before this fallback because AddDebugData takes the write lock,
      // and ReaderWriterLockSlim forbids taking a write lock while holding a read lock, even with
      // recursion enabled.
      var fromCache = myProvider.GetDebugDataForDocumentFromCache(url);
      if (fromCache == null)
        return null;
      AddDebugData(fromCache);
      return TryGetManagedDocument(fromCache, url);
    }

    private IManagedSymbolDocument TryGetManagedDocument(ExtendedDebugData data, FileSystemPath url)
    {
      var debugData = data.DebugData;
      // Documents are matched by the path's full string form.
      var debugDocument = debugData.TryGetDocument(url.FullPath);
      return debugDocument == null
        ? null
        : DebugDataUtil.ToManagedPdbDocument(debugDocument, myProvider.GetInternalReader(data), data.Origin, null);
    }


    private ExtendedDebugData TryGetDebugDataFromHost(uint token)
    {
      var debugDataTask = myProvider.GetTypeDebugInfoForToken(ModulePath, token);
      // Failures of the host request are reported through NotifyAboutError.
      return TaskHelper.GetTaskResult(debugDataTask, NotifyAboutError);
    }

    private ExtendedDebugData TryGetDebugDataFromHost(FileSystemPath url)
    {
      Task<ExtendedDebugData> typeDebugInfoForDocument = myProvider.GetTypeDebugInfoForDocument(url);
      return TaskHelper.GetTaskResult(typeDebugInfoForDocument, NotifyAboutError);
    }

    private void NotifyAboutError(Exception ex)
    {
      // The exception is not passed on; the session only gets a generic error notification.
      mySession.RaiseTargetNotificationSent("Could not get symbols", NotificationType.Error, NotificationSubject.Default);
    }
  }
}
