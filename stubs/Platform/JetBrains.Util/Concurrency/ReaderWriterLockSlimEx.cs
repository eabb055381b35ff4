// Stand-in for the maker's utility library (JetBrains.Util.Concurrency lock extensions): a reader/writer lock held
// for a using block.
using System;
using System.Threading;

namespace JetBrains.Util.Concurrency
{
  public static class ReaderWriterLockSlimEx
  {
    public static IDisposable UsingReadLock(this ReaderWriterLockSlim rwLock)
    {
      rwLock.EnterReadLock();
      return new Cookie(rwLock.ExitReadLock);
    }

    public static IDisposable UsingWriteLock(this ReaderWriterLockSlim rwLock)
    {
      rwLock.EnterWriteLock();
      return new Cookie(rwLock.ExitWriteLock);
    }

    private sealed class Cookie : IDisposable
    {
      private Action myExit;

      public Cookie(Action exit)
      {
        myExit = exit;
      }

      public void Dispose()
      {
        myExit?.Invoke();
        myExit = null;
      }
    }
  }
}
