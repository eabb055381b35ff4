/*
 * Thread-safe base for caches that map objects, through a key the subclass chooses, to disposable
 * info records. Each record is created under the write lock together with a lifetime nested in the
 * holder's. Removing a record, or disposing the holder, disposes the record and terminates that
 * lifetime. Lookups take the shared read lock, and GetAllObjectsInfo returns a snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JetBrains.Annotations;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Concurrency;

namespace Mono.Debugging.Client.AppDomainsInfo
{
  public abstract class ObjectInfoHolder<TKey, TObject, TObjectInfo> : IDisposable
    where TObjectInfo : class, IDisposable
  {
    protected Dictionary<TKey, TObjectInfo> ObjectsInfo { get; }
    protected ReaderWriterLockSlim ObjectInfoLock { get; }

    private readonly Lifetime myLifetime;
    private readonly Dictionary<TKey, LifetimeDefinition> myObjectLifetimes = new Dictionary<TKey, LifetimeDefinition>();

    /// <summary>
    /// Each object info lives in a lifetime nested in the holder's; it ends when the info is removed.
    /// </summary>
    protected ObjectInfoHolder(Lifetime lifetime)
    {
      myLifetime = lifetime;
      // Recursion is allowed because RemoveObjectInfo calls TryGetObjectInfo, which takes the read
      // lock while the write lock is already held.
      ObjectInfoLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
      ObjectsInfo = new Dictionary<TKey, TObjectInfo>();
    }

    protected abstract TKey GetKey([NotNull] TObject obj);

    [NotNull]
    protected TObjectInfo GetOrCreateObjectInfo([NotNull] TObject obj)
    {
      var key = GetKey(obj);

      using (ObjectInfoLock.UsingReadLock())
      {
        // Fast path: a record that already exists is found under the shared read lock.
        if (ObjectsInfo.TryGetValue(key, out var objectInfo))
          return objectInfo;
      }

      using (ObjectInfoLock.UsingWriteLock())
      {
        // Double check for changes, since it can be created in another thread.
        if (ObjectsInfo.TryGetValue(key, out var objectInfo))
          return objectInfo;

        var objectLifetime = myLifetime.CreateNested();
        objectInfo = CreateObjectInfo(objectLifetime.Lifetime, obj);
        // Both dictionaries receive the same key, which keeps them in step for RemoveObjectInfo
        // and Dispose.
        ObjectsInfo.Add(key, objectInfo);
        myObjectLifetimes.Add(key, objectLifetime);

        return objectInfo;
      }
    }

    [NotNull]
    protected abstract TObjectInfo CreateObjectInfo(Lifetime lifetime, [NotNull] TObject obj);

    [CanBeNull]
    protected TObjectInfo TryGetObjectInfo([NotNull] TObject obj)
    {
      var key = GetKey(obj);

      using (ObjectInfoLock.UsingReadLock())
      {
        if (ObjectsInfo.TryGetValue(key, out var objectInfo))
          return objectInfo;
      }

      // An unknown key returns null, and no info is created.
      return default;
    }

    protected bool RemoveObjectInfo([NotNull] TObject obj)
    {
      var key = GetKey(obj);

      using (ObjectInfoLock.UsingWriteLock())
      {
        var objectInfo = TryGetObjectInfo(obj);
        // The info is disposed before its lifetime is terminated.
        objectInfo?.Dispose();
        if (myObjectLifetimes.TryGetValue(key, out var objectLifetime))
        {
          myObjectLifetimes.Remove(key);
          objectLifetime.Terminate();
        }

        // Returns false when the object had no info.
        return ObjectsInfo.Remove(key);
      }
    }

    [NotNull]
    protected IEnumerable<TObjectInfo> GetAllObjectsInfo()
    {
      using (ObjectInfoLock.UsingReadLock())
        return ObjectsInfo.Values.ToArray();
    }

    public virtual void Dispose()
    {
      using (ObjectInfoLock.UsingWriteLock())
      {
        foreach (var appDomainInfo in ObjectsInfo.Values)
          appDomainInfo?.Dispose();

        ObjectsInfo.Clear();
        foreach (var objectLifetime in myObjectLifetimes.Values)
          objectLifetime.Terminate();
        myObjectLifetimes.Clear();
      }

      // The lock is disposed only after the write lock has been released, since a lock that is
      // still held cannot be disposed.
      ObjectInfoLock?.Dispose();
    }
  }
}
