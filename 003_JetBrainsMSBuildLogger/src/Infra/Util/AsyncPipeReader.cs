/*
 * Reads a Windows pipe handle with overlapped I/O on the system thread pool, passing each filled
 * block to a user callback and reporting end of data at most once. The constructor allocates one
 * native buffer and OVERLAPPED, binds the handle to a thread-pool I/O object and calls ReadLoop,
 * which issues ReadFile repeatedly while reads finish synchronously; pending reads continue from
 * IoCompletionCallback. If no client has connected yet, a step starts ConnectNamedPipe, and
 * WaitCallbackConnectNamedPipe resumes reading once it completes. These entry points run under the
 * myIsBusy lock, and myIsPendingRead allows one outstanding read. Lifetime termination cancels
 * pending I/O and drains callbacks.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using JetBrains.MSBuild.Logger.Annotations;
using JetBrains.MSBuild.Logger.Infra.Imitations;

namespace JetBrains.MSBuild.Logger.Infra.Util
{
  internal class AsyncPipeReader
  {
    /// <summary>
    /// When true, native buffers are freed ten seconds after the lifetime ends rather than at once;
    /// with false the constructor takes the immediate path.
    /// </summary>
    private static readonly bool OptionDeferReleaseNativeResources = false;

    /// <summary>
    /// This is 1 MiB (1,048,576 bytes) in 64-bit processes and 4,096 bytes in 32-bit ones, since
    /// IntPtr.Size is 8 or 4; each ReadFile asks for up to this many bytes.
    /// </summary>
    internal static readonly unsafe uint ReadBufferSize = (uint)(IntPtr.Size > 4 ? 1024 * 1024 : 4096);

    [CanBeNull] private readonly Action myFUserOnEof;

    [NotNull] private readonly Action<ByteBuffer> myFUserOnRead;
    /// <summary>
    /// Wait registration for the pending client connection; whichever of the wait callback or the
    /// lifetime action swaps it to zero first is the one that unregisters it.
    /// </summary>
    private IntPtr myHandleWaitForConnect;
    /// <summary>
    /// Counts callbacks running under myIsBusy; because that lock is re-entrant, a nonzero value
    /// seen by the termination action means termination was called from inside a callback on the
    /// same thread.
    /// </summary>
    private int myIsInCallback;
    private int myIsPendingConnectPipe;

    /// <summary>
    /// Set from 0 to 1 by a compare-exchange before each ReadFile and back to 0 by whichever path
    /// claims its completion, so a synchronous result and the thread-pool callback never both
    /// handle one read.
    /// </summary>
    private int myIsPendingRead;
    /// <summary>
    /// Flips to 1 once in OnNoMoreRead; after that, completion callbacks return without reading.
    /// </summary>
    private volatile int myIsReadChainStopped;
    private readonly Lifetime myLifetime;
    [NotNull] private readonly ILogger Logger = JetBrains.MSBuild.Logger.Infra.Imitations.Logger.GetLogger<AsyncPipeReader>();
    [NotNull] private readonly LockObject myIsBusy = new LockObject();
    private unsafe OVERLAPPED* myOverlapped;
    private readonly unsafe void* myPipeReadHandle;
    private unsafe void* myReadBuffer;
    private unsafe void* myTpIo;

    /// <summary>
    /// Wraps a raw handle in a SafeWaitHandle; isOwning decides whether disposing it closes the
    /// native handle.
    /// </summary>
    private class NativeWaitHandle : WaitHandle
    {
      internal unsafe NativeWaitHandle(void* handle, bool isOwning) => SafeWaitHandle = new SafeWaitHandle((IntPtr) handle, isOwning);
    }

    internal unsafe AsyncPipeReader([NotNull] Lifetime lifetime, [NotNull] void* hPipeRead, [NotNull] Action<ByteBuffer> FOnRead, [CanBeNull, Optional] Action FUserOnEof)
    {
      if (lifetime == null) throw new ArgumentNullException("lifetime");
      if (hPipeRead == null) throw new ArgumentNullException("hPipeRead");
      if (FOnRead == null) throw new ArgumentNullException("FOnRead");
      myLifetime = lifetime;
      myPipeReadHandle = hPipeRead;
      myFUserOnRead = FOnRead;
      myFUserOnEof = FUserOnEof;
      // A separate lifetime under the eternal one owns the buffer, the OVERLAPPED and the callback
      // delegate, so their release can be delayed past the reader's own lifetime.
      var defNative = Lifetimes.Define(EternalLifetime.Instance, "DeferredFreeBuffers");
      if (OptionDeferReleaseNativeResources)
        lifetime.AddAction(() =>
          {
            JetTaskEx.Delay(TimeSpan.FromSeconds(10)).ContinueWith(o => defNative.Terminate());
          });
      else
        lifetime.AddAction(() => defNative.Terminate());
      // With skip-on-success, a ReadFile that succeeds at once queues no completion to the thread
      // pool, so ReadLoopStep handles that result itself and must cancel the StartThreadpoolIo it
      // made.
      if (!Kernel32Dll.SetFileCompletionNotificationModes(hPipeRead, FILE_SKIP.FILE_SKIP_COMPLETION_PORT_ON_SUCCESS).ToBool())
        throw new Exception("Could not set up the handle to skip completion port on success.", new Win32Exception());
      myReadBuffer = (void*) Marshal.AllocHGlobal((int) ReadBufferSize);
      defNative.Lifetime.AddAction(() =>
        {
          Marshal.FreeHGlobal((IntPtr) myReadBuffer);
          myReadBuffer = null;
        });
      myOverlapped = (OVERLAPPED*) Marshal.AllocHGlobal(sizeof (OVERLAPPED));
      defNative.Lifetime.AddAction(() =>
        {
          Marshal.FreeHGlobal((IntPtr) myOverlapped);
          myOverlapped = null;
        });
      // ReadFile needs a zeroed OVERLAPPED, so the offsets and hEvent start at zero.
      MemoryUtil.ZeroMemory(myOverlapped, (uint) sizeof (OVERLAPPED));
      var ontioThunk = new IoCompletionCallback(IoCompletionCallback);
      // The function pointer passed to CreateThreadpoolIo does not keep the delegate alive, so the
      // delegate is referenced from the deferred lifetime and pinned in NativeThunksForDelegates
      // until that lifetime ends.
      defNative.Lifetime.AddRef(ontioThunk);
      defNative.Lifetime.AddDispose(NativeThunksForDelegates.Pin(ontioThunk, "AsyncPipeReader IoCompletionCallback"));
      var callback = (void*) Marshal.GetFunctionPointerForDelegate(ontioThunk);
      myTpIo = Kernel32Dll.CreateThreadpoolIo(hPipeRead, callback, null, null);
      if (myTpIo == null)
        throw new Exception("CreateThreadpoolIo failed.", new Win32Exception());
      lifetime.AddAction(() =>
        {
          Kernel32Dll.CloseThreadpoolIo(myTpIo);
          myTpIo = null;
        });
      // Runs at termination: it cancels the outstanding read or connect, then drains thread-pool
      // callbacks before the handles and buffers are released.
      lifetime.AddAction(() =>
        {
          bool inCallback;
          // A callback on another thread holds myIsBusy for its whole body, so this waits for it;
          // only a callback on this same thread can leave the count nonzero here.
          lock (myIsBusy)
            inCallback = myIsInCallback > 0;
          if (inCallback)
          {
            ILoggerEx.LogAssertion(Logger, "The pipe reader lifetime has been terminated from within a user callback. Lifetime terminations should not be nested in the middle of pipe operations.");
            return;
          }
          if (myIsPendingRead != 0)
          {
            // ERROR_NOT_FOUND means the read already completed and there was nothing left to
            // cancel.
            if (!Kernel32Dll.CancelIoEx(myPipeReadHandle, myOverlapped).ToBool())
            {
              var err = (WinError) Marshal.GetLastWin32Error();
              if (err != WinError.ERROR_NOT_FOUND)
                Logger.Error(new Win32Exception((int)err), "Failed to cancel the pending IO operations.");
            }
            else
            {
              uint transferred;
              // Blocks until the cancelled read finishes, so the kernel stops writing into the
              // buffer; ERROR_OPERATION_ABORTED is the expected result of a successful cancel.
              if (!Kernel32Dll.GetOverlappedResult(myPipeReadHandle, myOverlapped, &transferred, fWait: 1).ToBool())
              {
                var err = (WinError) Marshal.GetLastWin32Error();
                if (err != WinError.ERROR_OPERATION_ABORTED)
                  Logger.Error(new Win32Exception((int)err), "Failed to wait for the canceling of the pending IO operations to complete.");
              }
            }
          }
          else if (myIsPendingConnectPipe != 0)
          {
            if (!Kernel32Dll.CancelIoEx(myPipeReadHandle, myOverlapped).ToBool())
            {
              var err = (WinError) Marshal.GetLastWin32Error();
              if (err != WinError.ERROR_NOT_FOUND)
                Logger.Error(new Win32Exception((int)err), "Failed to cancel the pending pipe connection await operation.");
            }
          }
          // Passing 1 discards queued callbacks that have not started and waits for running ones,
          // so no callback touches the buffer after it is freed.
          Kernel32Dll.WaitForThreadpoolIoCallbacks(myTpIo, fCancelPendingCallbacks: 1);
        });
      // The first read starts here, so any exception from the first ReadLoopStep escapes to
      // whoever constructs the reader.
      ReadLoop();
    }

    /// <summary>
    /// Thread-pool completion for each pending ReadFile; it runs under myIsBusy and dispatches on
    /// the Win32 result code.
    /// </summary>
    private unsafe void IoCompletionCallback(void* Instance, void* Context, void* Overlapped, uint IoResult,
      UIntPtr NumberOfBytesTransferred, void* Io)
    {
      lock (myIsBusy)
      {
        myIsInCallback++;
        try
        {
          if (myIsReadChainStopped != 0)
            return;
          // Claims the read; a result other than 1 means ReadLoopStep already consumed a
          // synchronous completion, and this notification is ignored.
          if (Interlocked.CompareExchange(ref myIsPendingRead, 0, 1) != 1)
            return;
          var err = (WinError) IoResult;
          switch (err)
          {
            case WinError.NO_ERROR:
              var bytesTransferred = (ulong) NumberOfBytesTransferred;
              // A successful completion with zero bytes is treated as end of data.
              if (bytesTransferred == 0)
              {
                OnNoMoreRead();
                return;
              }
              try
              {
                // ByteBuffer.Length is a uint, so a larger count cannot be represented.
                if (bytesTransferred > uint.MaxValue)
                  throw new InvalidOperationException($"The data package of size {bytesTransferred:N0} bytes is too large to be handled.");
                // The next ReadFile, issued just below, reuses this buffer, so the user callback
                // must copy anything it keeps before returning. For example, when 300 bytes
                // arrive, OnRead gets Length 300 and then ReadLoop starts the next read into the
                // same memory.
                OnRead(new ByteBuffer
                  {
                    Data = (byte*) myReadBuffer,
                    Length = (uint) bytesTransferred
                  });
              }
              catch (Exception ex)
              {
                Logger.Error(ex, "Error processing {0:N0} bytes of async read data.", bytesTransferred);
              }
              // Runs on the callback thread while it still holds myIsBusy; the lock is re-entrant,
              // so ReadLoopStep can take it again.
              ReadLoop();
              break;
            case WinError.ERROR_BROKEN_PIPE:
            case WinError.ERROR_PIPE_NOT_CONNECTED:
              // Normal completion: The pipe has been closed.
              Logger.Verbose("The async read operation has completed with a message that the pipe has been closed.");
              OnNoMoreRead();
              return;
            case WinError.ERROR_OPERATION_ABORTED:
              Logger.Verbose("The async read operation has been aborted.");
              // Disposal flow
              OnNoMoreRead();
              return;
            default:
              // Other errors reach the outer catch, which logs them and ends the read chain.
              throw new Win32Exception((int) err);
          }
        }
        catch (Exception ex)
        {
          Logger.Error(ex, "The IO operation completed with an error.");
          OnNoMoreRead();
        }
        finally
        {
          myIsInCallback--;
        }
      }
    }

    /// <summary>
    /// False after lifetime termination or after end of data has been reported.
    /// </summary>
    internal bool IsRunning => !myLifetime.IsTerminated && myIsReadChainStopped != 1;

    private void OnNoMoreRead()
    {
      try
      {
        // Only the first caller flips the flag and raises the EOF callback; later calls from any
        // path return at once.
        if (Interlocked.CompareExchange(ref myIsReadChainStopped, 1, 0) != 0)
          return;
        myFUserOnEof?.Invoke();
      }
      catch (Exception ex)
      {
        Logger.Error(ex, "The user callback has failed to process the EOF.");
      }
    }

    /// <summary>
    /// User exceptions are logged and swallowed so that the read chain continues.
    /// </summary>
    private void OnRead(ByteBuffer buffer)
    {
      try
      {
        myFUserOnRead(buffer);
      }
      catch (Exception ex)
      {
        Logger.Error(ex, "The user callback has failed to process the received data.");
      }
    }

    /// <summary>
    /// Loops while reads complete synchronously; a pending read returns false, and its completion
    /// callback calls ReadLoop again.
    /// </summary>
    private void ReadLoop()
    {
      while (ReadLoopStep());
    }

    /// <summary>
    /// Read data from the pipe and call the user on each block of data. Executes in multiple calling contexts.
    /// </summary>
    private unsafe bool ReadLoopStep()
    {
      // Checked under the lock: once the lifetime is terminated, the step reports end of data
      // instead of starting a read.
      lock (myIsBusy)
      {
        if (myLifetime.IsTerminated)
        {
          OnNoMoreRead();
          return false;
        }
        // ReSharper disable once PossibleNullReferenceException
        Kernel32Dll.StartThreadpoolIo(myTpIo);
        // Guards the single shared buffer and OVERLAPPED, so starting a second read while one is
        // pending throws.
        if (Interlocked.CompareExchange(ref myIsPendingRead, 1, 0) != 0)
          throw new InvalidOperationException("Must not do a new read before completing the previous one.");
        var res = Kernel32Dll.ReadFile(myPipeReadHandle, myReadBuffer, ReadBufferSize, null, myOverlapped);
        var err = (WinError) (res.ToBool() ? 0 : Marshal.GetLastWin32Error());
        switch (err)
        {
          case WinError.ERROR_IO_PENDING:
            // Perhaps the most common case – completion notification is posted by the I/O manager asynchronously.
            return false;
          case WinError.ERROR_BROKEN_PIPE:
          case WinError.ERROR_PIPE_NOT_CONNECTED:
            Kernel32Dll.CancelThreadpoolIo(myTpIo);
            Logger.Verbose("The async call to ReadFile has indicated a closed pipe.");
            OnNoMoreRead();
            return false;
          case WinError.NO_ERROR: // Operation completed after ReadFile returned, or is synchronous
            // If this compare-exchange fails, the completion callback already claimed the read, so
            // the step stops.
            if (Interlocked.CompareExchange(ref myIsPendingRead, 0, 1) != 1)
              return false;
            Kernel32Dll.CancelThreadpoolIo(myTpIo);
            uint transferred;
            // With fWait 0 this only reads the byte count that the finished operation left in the
            // OVERLAPPED.
            var overlapResult = Kernel32Dll.GetOverlappedResult(myPipeReadHandle, myOverlapped, &transferred, 0);
            var overlappedError = (WinError) (overlapResult.ToBool() ? 0 : Marshal.GetLastWin32Error());
            switch (overlappedError)
            {
              case WinError.NO_ERROR:
                OnRead(new ByteBuffer
                  {
                    Data = (byte*) myReadBuffer,
                    Length = transferred
                  });
                // True makes ReadLoop issue the next read immediately.
                return true;
              case WinError.ERROR_IO_INCOMPLETE:
                throw new InvalidOperationException("The overlapped read has completed synchronously, but the overlapped result is incomplete.");
              case WinError.ERROR_BROKEN_PIPE:
                Logger.Verbose("The async call to ReadFile has returned sync and indicated a closed pipe.");
                OnNoMoreRead();
                return false;
              default:
                throw new InvalidOperationException("The asynchronous read has returned synchronously without an error, but returned an overlapped result error.", new Win32Exception((int) overlappedError));
            }
          // The named pipe exists but no client has connected, so reading is switched to an
          // overlapped ConnectNamedPipe.
          case WinError.ERROR_PIPE_LISTENING:
            // If lpOverlapped is not NULL, the function returns FALSE and GetLastError returns the value ERROR_IO_PENDING while the operation is in progress. The event handle specified in the OVERLAPPED structure will be set to the signaled state upon the connection of a client to the named pipe. The caller can use the GetOverlappedResult function to determine whether the named pipe client is connected.
            if (Interlocked.CompareExchange(ref myIsPendingRead, 0, 1) != 1)
            {
              ILoggerEx.LogAssertion(Logger, "We've initiated a read and it failed, but there is no state that there is a read pending.");
            }
            Kernel32Dll.CancelThreadpoolIo(myTpIo);
            Kernel32Dll.CancelIoEx(myPipeReadHandle, myOverlapped);
            Logger.Verbose("The client has not yet connected to the pipe. Will await for connection.");
            myIsPendingConnectPipe = 1;
            // Zeroed again before reuse, then given a manual-reset, initially unsignaled event
            // that ConnectNamedPipe signals when a client connects.
            MemoryUtil.ZeroMemory(myOverlapped, (uint) sizeof (OVERLAPPED));
            var hOverlappedWaitEvent = Kernel32Dll.CreateEventW(null, 1, 0, null);
            if (hOverlappedWaitEvent == null)
              throw new InvalidOperationException("Could not create the wait event.", new Win32Exception());
            // Each pass through this branch creates one event and adds one matching close action.
            myLifetime.AddAction(() => Kernel32Dll.CloseHandle(hOverlappedWaitEvent));
            myOverlapped->hEvent = hOverlappedWaitEvent;
            var retConnect = Kernel32Dll.ConnectNamedPipe(myPipeReadHandle, myOverlapped);
            var connectError = (WinError) (retConnect.ToBool() ? 0 : Marshal.GetLastWin32Error());
            switch (connectError)
            {
              // The client is already connected, so true makes ReadLoop start reading at once.
              case WinError.NO_ERROR:
              case WinError.ERROR_PIPE_CONNECTED:
                // If the function succeeds, the return value is nonzero.
                myIsPendingConnectPipe = 0;
                Kernel32Dll.GetOverlappedResult(myPipeReadHandle, myOverlapped, &transferred, fWait: 1);
                return true;
              case WinError.ERROR_NO_DATA:
                // The pipe is... closed.
                // If the function fails, the return value is zero.
                Kernel32Dll.GetOverlappedResult(myPipeReadHandle, myOverlapped, &transferred, fWait: 1);
                Logger.Verbose("The client has already connected and disconnected from the pipe, aborting reads.");
                OnNoMoreRead();
                return false;
              // The connection is pending: a one-shot thread-pool wait on the event calls
              // WaitCallbackConnectNamedPipe. Its delegate is pinned for the reader's lifetime
              // because native code holds only its function pointer.
              case WinError.ERROR_IO_PENDING:
                WAITORTIMERCALLBACK waitorthread = WaitCallbackConnectNamedPipe;
                myLifetime.AddRef(waitorthread);
                myLifetime.AddDispose(NativeThunksForDelegates.Pin(waitorthread,"OnConnectNamedPipeCompleted"));
                void* phNewWaitObject;
                if (!Kernel32Dll.RegisterWaitForSingleObject(&phNewWaitObject, hOverlappedWaitEvent,
                  (void*) Marshal.GetFunctionPointerForDelegate(waitorthread), null, WinDef.INFINITE,
                  RegisterWaitForSingleObjectFlags.WT_EXECUTEDEFAULT | RegisterWaitForSingleObjectFlags.WT_EXECUTEONLYONCE).ToBool())
                {
                  throw new InvalidOperationException("Could not register for waiting on the pipe handle for the clients to connect to the pipe.",
                    new Win32Exception());
                }
                myHandleWaitForConnect = (IntPtr) phNewWaitObject;
                // INVALID_HANDLE_VALUE makes UnregisterWaitEx wait for a wait callback that is
                // already running before it returns.
                myLifetime.AddAction(() =>
                {
                  var hwait = (void*) Interlocked.Exchange(ref myHandleWaitForConnect, IntPtr.Zero);
                  if (hwait != null)
                    Kernel32Dll.UnregisterWaitEx(hwait, WinDef.INVALID_HANDLE_VALUE);
                });
                // False ends this ReadLoop; reading resumes from the wait callback.
                return false;
              default:
                // If the return value is zero and GetLastError returns ERROR_IO_PENDING, the operation is overlapped and pending.
                // If the return value is zero and GetLastError returns ERROR_PIPE_CONNECTED, the client is connected, and reading can start.
                Kernel32Dll.GetOverlappedResult(myPipeReadHandle, myOverlapped, &transferred, fWait: 1);
                throw new Exception("An attempt to await for the client to connect has failed.",
                  new Win32Exception((int) connectError));
            }
          default:
            // ReadFile failed outright, so no completion will be queued, and the started
            // thread-pool I/O is cancelled before throwing.
            Kernel32Dll.CancelThreadpoolIo(myTpIo);
            throw new Exception("The attempt to read a file has failed.", new Win32Exception((int) err));
        }
      }
    }

    /// <summary>
    /// Runs once when a client connects and then starts the read loop.
    /// </summary>
    private unsafe void WaitCallbackConnectNamedPipe(void* lpparameter, byte timerorwaitfired)
    {
      lock (myIsBusy)
      {
        myIsInCallback++;
        try
        {
          // Use this single point to set the "only one connection per pipe" for either cases: newly connected pipe or one that was retrieved via ReadFile.
          myIsPendingConnectPipe = 0;
          Logger.Verbose("The client has connected to our pipe, can start reading.");
          var hwait = (void*) Interlocked.Exchange(ref myHandleWaitForConnect, IntPtr.Zero);
          // Passes null instead of INVALID_HANDLE_VALUE so that unregistering does not wait for
          // running callbacks, including this one, which would block forever.
          if (hwait != null)
            Kernel32Dll.UnregisterWaitEx(hwait, null);
          uint transferred;
          // Completes the connect operation before the OVERLAPPED is zeroed; zeroing also drops
          // the event handle so later reads do not use it.
          Kernel32Dll.GetOverlappedResult(myPipeReadHandle, myOverlapped, &transferred, fWait: 1);
          MemoryUtil.ZeroMemory(myOverlapped, (uint) sizeof (OVERLAPPED));
          // Reads now run on this wait thread until one goes pending.
          ReadLoop();
        }
        catch (Exception ex)
        {
          Logger.Error(ex, "Error processing callback upon pipe client connection.");
        }
        finally
        {
          myIsInCallback--;
        }
      }
    }
  }
}
