// Stand-in for the IDE's unit-test framework (JetBrains.ReSharper.UnitTestFramework.UT): the lock of the unit-test
// model, taken to read elements and sessions. Working: a reader/writer lock.
using System;
using System.Threading;
using JetBrains.Util.Concurrency;

namespace JetBrains.ReSharper.UnitTestFramework
{
  public static class UT
  {
    private static readonly ReaderWriterLockSlim ourLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

    public static IDisposable ReadLock() => ourLock.UsingReadLock();

    public static IDisposable WriteLock() => ourLock.UsingWriteLock();
  }
}
