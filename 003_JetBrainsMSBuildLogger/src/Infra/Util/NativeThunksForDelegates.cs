/*
 * Keeps delegates reachable while native code holds function pointers made from them, by storing
 * each one in a static map keyed by reference identity. Pin adds an instance and returns an Undo
 * whose Dispose removes it, and the map's strong reference keeps the delegate from garbage
 * collection until then.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using JetBrains.MSBuild.Logger.Annotations;

namespace JetBrains.MSBuild.Logger.Infra.Util
{
  internal static class NativeThunksForDelegates
  {
    [NotNull] private static readonly ConcurrentDictionary<object, string> myPinnedThunkedDelegates = new ConcurrentDictionary<object, string>(new DelegateComparer());

    /// <summary>
    /// Compares by reference and identity hash, so two distinct delegates with the same target and
    /// method, which Delegate.Equals treats as equal, are pinned as separate entries.
    /// </summary>
    private class DelegateComparer : IEqualityComparer<object>
    {
      bool IEqualityComparer<object>.Equals(object x, object y) => ReferenceEquals(x, y);

      int IEqualityComparer<object>.GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
    }

    internal struct Undo : IDisposable
    {
      private readonly ConcurrentDictionary<object, string> myCollection;
      private readonly object myInstance;
      private readonly string myName;

      internal Undo(ConcurrentDictionary<object, string> collection, object instance, string name)
      {
        myCollection = collection;
        myInstance = instance;
        myName = name;
      }

      public void Dispose()
      {
        // Removing an instance that is not in the map, for example on a second Dispose, throws.
        if (!myCollection.TryRemove(myInstance, out var _))
          throw new InvalidOperationException($"There is no such instance for “{myName}” in the map.");
      }
    }

    internal static Undo Pin([NotNull] object instance, [NotNull] string name)
    {
      if (instance == null)
        throw new ArgumentNullException("instance");
      if (string.IsNullOrEmpty(name))
        throw new ArgumentNullException("name");
      // Pinning the same instance twice throws rather than counting, so it must be unpinned once
      // before it can be pinned again.
      if (!myPinnedThunkedDelegates.TryAdd(instance, name))
        throw new InvalidOperationException($"Duplicate delegate instance encountered for “{name}”.");
      return new Undo(myPinnedThunkedDelegates, instance, name);
    }
  }
}
