// Stand-in for the maker's utility library (a reader/writer lock whose read and write sides are taken for a using
// block): a working lock over ReaderWriterLockSlim; a thread may take it again while it holds it.
using System;
using System.Threading;

namespace JetBrains.Util.Concurrency
{
  public sealed class ReadWriteLock
  {
    private readonly ReaderWriterLockSlim myLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

    public ReadWriteLock()
    {
      ReadLock = new Side(this, false);
      WriteLock = new Side(this, true);
    }

    public Side ReadLock { get; }
    public Side WriteLock { get; }

    public sealed class Side
    {
      private readonly ReadWriteLock myOwner;
      private readonly bool myWrite;

      internal Side(ReadWriteLock owner, bool write)
      {
        myOwner = owner;
        myWrite = write;
      }

      public IDisposable Using() => myWrite ? myOwner.myLock.UsingWriteLock() : myOwner.myLock.UsingReadLock();

      /// <summary>Whether the thread, which must be the calling one, may read: it holds the read or the write side.</summary>
      public bool HasReadAccess(Thread thread) =>
        thread == Thread.CurrentThread && (myOwner.myLock.IsReadLockHeld || myOwner.myLock.IsWriteLockHeld || myOwner.myLock.IsUpgradeableReadLockHeld);
    }
  }
}
