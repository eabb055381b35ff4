/*
 * Carries length-prefixed binary packets one way over a Windows named pipe. The reader side
 * creates a uniquely named inbound pipe and opens its writer end in the same process. It encodes
 * that writer handle and the process id into a channel-name string. The writer side parses that
 * string, duplicates the handle from the owning process, and writes packets to it. Each packet is
 * an 8-byte header (magic value plus body length) followed by the body. The reader rebuilds
 * packets from arbitrary chunks, writers drain a queue through one pump task, and every handle and
 * task is released through lifetime actions.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.MSBuild.Logger.Annotations;
using JetBrains.MSBuild.Logger.Infra.Imitations;
using JetBrains.MSBuild.Logger.Infra.Util;
using static JetBrains.MSBuild.Logger.Infra.Util.Kernel32Dll;
using static JetBrains.MSBuild.Logger.Infra.Util.WinDef;

namespace JetBrains.MSBuild.Logger.Channels
{
  // ReSharper disable AssignNullToNotNullAttribute
  internal class NamedPipeNativeMessageChannel : IPipeMessageChannel
  {
    #region Data

    /// <summary>
    /// The constructor is private, so the only instance is the one exposed through Factory.
    /// </summary>
    private NamedPipeNativeMessageChannel() { }

    /// <summary>
    /// This prefix is the first slash-separated token of every serialized channel name, and
    /// DeserializeHandleFromChannelName rejects names whose first token differs.
    /// </summary>
    private static readonly string ChannelNameSerializationPrefix = "JetNpnmc";

    [NotNull]
    internal static readonly IPipeMessageChannel Factory = new NamedPipeNativeMessageChannel();

    /// <summary>
    /// Used as both the input and the output buffer size of the pipe created in OpenReaderPipe;
    /// IntPtr.Size above 4 means a 64-bit process.
    /// </summary>
    private static readonly uint PipeBufferSize =
      IntPtr.Size > 4
        ? 0x00100000u // 1 Mb
        : 0x1000u; // 4 Kb

    /// <summary>
    /// The wire header is two uints, so Sizeof is 8. It is copied to and from byte arrays as raw
    /// memory, so fields keep the machine's native byte order.
    /// </summary>
    private unsafe struct Header
    {
      internal static readonly uint MagicValue = 573036119;

      internal static readonly uint Sizeof = (uint) sizeof(Header);

      internal uint Magic;
      internal uint BodyLength;

      /// <summary>
      /// The bounds check keeps all 8 header bytes inside the buffer; with an 8-byte buffer, only
      /// offset 0 is accepted.
      /// </summary>
      internal static Header ReinterpretCastFrom(byte[] buffer, int offset)
      {
        if (offset < 0 || offset + Sizeof > buffer.Length) throw new ArgumentOutOfRangeException(paramName: nameof(offset), actualValue: offset, message: "Falls out.");

        fixed (byte* pbyte = buffer)
          return *(Header*) (pbyte + offset);
      }

      internal void ReinterpretCastTo(byte[] buffer, int offset)
      {
        if (offset < 0 || offset + Sizeof > buffer.Length) throw new ArgumentOutOfRangeException(paramName: nameof(offset), actualValue: offset, message: "Falls out.");

        fixed (byte* pbyte = buffer)
          *(Header*) (pbyte + offset) = this;
      }

      /// <summary>
      /// A wrong magic value means the stream is out of step or damaged, so this throws rather than
      /// let a garbage length drive the next read.
      /// </summary>
      internal uint GetValidatedBodyLength()
      {
        if (Magic != MagicValue) throw new FormatException("Corrupted data.");
        return BodyLength;
      }

      internal static Header FromBodyLength(uint cb) => new Header {Magic = MagicValue, BodyLength = cb};
    }

    #endregion


    #region Channel factory

    /// <summary>
    /// On any setup failure this logs and returns a reader named by the bare GUID whose wait task
    /// is already complete, so the caller gets no exception.
    /// </summary>
    unsafe ChannelReader IPipeMessageChannel.CreateReader([NotNull] Lifetime lifetime, [NotNull] Action<byte[], uint, uint> FOnRead, [NotNull] ILogger logger)
    {
      _ = lifetime ?? throw new ArgumentNullException(nameof(lifetime));
      _ = FOnRead ?? throw new ArgumentNullException(nameof(FOnRead));
      _ = logger ?? throw new ArgumentNullException(nameof(logger));

      // A fresh GUID per reader, together with FILE_FLAG_FIRST_PIPE_INSTANCE, makes creation fail
      // rather than join a pipe that already exists.
      var name = Guid.NewGuid().ToUpperCurlyString();
      try
      {
        var hPipe = OpenReaderPipe(lifetime, sChannelName: name);
        // The writer end lives under its own nested lifetime so that EndpointAndWaitAsync can
        // close this process's copy early, before the outer lifetime ends.
        var defWriterEnd = Lifetimes.Define(lifetime, "WriterEndHandle");
        var hChild = OpenWriterPipe(defWriterEnd.Lifetime, sChannelName: name);

        // Let's keep the current buffered read version as a baseline implementation for the future.
        var isReadingHeader = true;
        // Reassembly state: cbFullPacket is the byte count the current part needs (8 for a header,
        // then the body length), and cbInBuffer is how many bytes of it are gathered.
        var cbFullPacket = Header.Sizeof;
        var cbInBuffer = 0U;
        var buffer = new byte[81920];
        var taskerOnEof = new TaskCompletionSource<Missing>();
        new AsyncPipeReader(lifetime, hPipe, OnDataAvailable, OnEof).NotNull();

        // Result
        return new ChannelReader(SerializeHandleToChannelName(hChild), EndpointAndWaitAsync);

        // Handlers
        void OnDataAvailable(ByteBuffer data)
        {
          // A chunk can span packet boundaries. With a 20-byte body and a 30-byte chunk, 8 bytes
          // complete the header, the next 20 complete the body and fire the callback, and the last
          // 2 bytes begin the next header.
          while (data.Length > 0)
          {
            var cb = Math.Min(cbFullPacket - cbInBuffer, data.Length);
            MemoryUtil.CopyMemory(data.Data, buffer, cbInBuffer, cb);
            cbInBuffer += cb;

            data.Data += unchecked((int) cb);
            data.Length -= cb;

            if (cbInBuffer >= cbFullPacket)
            {
              // Each copy takes at most the bytes still needed, so overshooting the target can
              // only mean broken bookkeeping.
              if (cbInBuffer != cbFullPacket) throw new Exception("Read mismatch.");

              if (isReadingHeader)
              {
                isReadingHeader = false;
                cbFullPacket = Header.ReinterpretCastFrom(buffer, offset: 0).GetValidatedBodyLength();
                cbInBuffer = 0;
                // Grows to the larger of the body size and twice the current size: an 81920-byte
                // buffer facing a 100000-byte body becomes 163840 bytes.
                if (buffer.Length < cbFullPacket)
                  buffer = new byte[Math.Max(cbFullPacket, val2: buffer.Length << 1)];
              }
              else
              {
                try
                {
                  // The same buffer is refilled by the next packet, so the callback must copy
                  // anything it keeps beyond this call.
                  FOnRead(buffer, arg2: 0, cbFullPacket);
                }
                catch (Exception ex)
                {
                  // A failing callback is only logged, and the state still resets below, so the
                  // stream stays aligned on the next header.
                  logger.Error(ex, text: "The user callback has failed to process the received packet.");
                }

                isReadingHeader = true;
                cbFullPacket = Header.Sizeof;
                cbInBuffer = 0;
              }
            }
          }
        }

        void OnEof() => taskerOnEof.SetResult(Missing.Value);

        // Closes this process's writer handle, then returns the task that OnEof completes.
        Task EndpointAndWaitAsync()
        {
          defWriterEnd.Terminate();
          return taskerOnEof.Task;
        }
      }
      catch (Exception ex)
      {
        logger.Error(ex, text: "Failed to set up the reader channel.");
        return new ChannelReader(name, Task.FromResult(Missing.Value));
      }
    }

    /// <summary>
    /// Returns a writer that only enqueues items; a single background pump does the actual pipe
    /// writes in queue order.
    /// </summary>
    ChannelWriter<TItem> IPipeMessageChannel.CreateWriter<TItem>([NotNull] Lifetime lifetime, [NotNull] string sChannelName, [NotNull] ChannelWriter<TItem>.ItemSerializer serializer, [NotNull] ILogger logger)
    {
      _ = lifetime ?? throw new ArgumentNullException(nameof(lifetime));
      _ = sChannelName ?? throw new ArgumentNullException(nameof(sChannelName));
      _ = serializer ?? throw new ArgumentNullException(nameof(serializer));
      _ = logger ?? throw new ArgumentNullException(nameof(logger));

      IntPtr hPipe;
      unsafe { hPipe = (IntPtr) DeserializeHandleFromChannelName(lifetime, sChannelName); }
      // Cancels the pump loop when the lifetime terminates.
      var token = new CancellationTokenSource().With(cts => lifetime.AddAction(cts.Cancel)).Token;
      var queueItemsToSend = new ConcurrentQueue<TItem>();
      var waithandle = new ManualResetAwaitHandle();
      // StartNew with an async lambda yields a Task of Task; Unwrap gives a task that covers the
      // whole loop.
      var taskPump = Task.Factory.StartNew(async () =>
      {
        while (!token.IsCancellationRequested)
        {
          // Sleeps until at least one Set since the last wake, then drains everything queued.
          await waithandle.ResetAndWaitAsync();

          while (!token.IsCancellationRequested && queueItemsToSend.TryDequeue(out var item))
            WriteItem(item);
        }
      }, token).Unwrap();
      // On termination, the pump is woken so that it can observe cancellation, and then it is
      // waited on through JetDispatcher.RunOrSleep.
      lifetime.AddAction(() =>
      {
        waithandle.Set();
        JetDispatcher.RunOrSleep(taskPump, TimeSpan.MaxValue);
      });
      return new ChannelWriter<TItem>(item =>
      {
        // Writing after the lifetime has ended is logged as an assertion; the item is still
        // enqueued.
        lifetime.LogAssertIsAlive();

        queueItemsToSend.Enqueue(item);
        waithandle.Set();
      });

      // Helpers
      unsafe void WriteItem(TItem item)
      {
        // The body is the marshaled item plus a leading uint holding the whole buffer length. A
        // 12-byte struct gives a 16-byte body and a 24-byte buffer, and 24 is stored. Overflow
        // throws OverflowException.
        var cbBody = checked((uint) Marshal.SizeOf(item) + sizeof(uint));
        var buffer = new byte[Header.Sizeof + cbBody];
        Header.FromBodyLength(cbBody).ReinterpretCastTo(buffer, offset: 0);
        fixed (byte* pbyte = buffer)
        {
          byte* pp = pbyte + Header.Sizeof;
          *(uint*) pp = (uint) buffer.Length;
          Marshal.StructureToPtr(item, (IntPtr) (pp + sizeof(uint)), fDeleteOld: false);
        }

        var lpoverlapped = new NativeOverlapped();
        // A zero return from WriteFile is treated as failure and wrapped with the last Win32
        // error.
        if (WriteFile(hPipe, buffer, (uint) buffer.Length, null, &lpoverlapped) == 0)
        {
          var ex = new Win32Exception();
          throw new Exception($"Failed to write {buffer.Length} bytes into the pipe", ex);
        }
      }
    }

    /// <summary>
    /// Coalesces signals: while myCanRelease is 1, the first Set flips it to 0 and releases the
    /// semaphore (max count 1). Further Sets do nothing until the waiter wakes and re-arms the
    /// flag.
    /// </summary>
    private class ManualResetAwaitHandle
    {
      private int myCanRelease = 1; // mutable
      private readonly SemaphoreSlim mySemaphore = new SemaphoreSlim(0, 1);

      [NotNull]
      internal async Task ResetAndWaitAsync()
      {
        await mySemaphore.WaitAsync();
        Interlocked.MemoryBarrier();
        myCanRelease = 1;
      }

      internal void Set()
      {
        if (Interlocked.CompareExchange(ref myCanRelease, value: 0, comparand: 1) == 1)
          mySemaphore.Release();
      }
    }




    /// <summary>
    /// All waiters share the one pending completion source installed by the first
    /// ResetAndWaitAsync. Set detaches and completes it, so the next wait starts fresh, and a Set
    /// with no waiter does nothing.
    /// </summary>
    private class TaskCompletionAwaitHandle
    {
      [CanBeNull]
      private TaskCompletionSource<Missing> myTasker;

      [NotNull]
      internal Task<Missing> ResetAndWaitAsync()
      {
        var newtasker = new TaskCompletionSource<Missing>();
        var oldtasker = Interlocked.CompareExchange(ref myTasker, newtasker, comparand: null);
        return (oldtasker ?? newtasker).Task;
      }

      internal void Set()
      {
        var tasker = Interlocked.Exchange(ref myTasker, value: null);
        tasker?.SetResult(Missing.Value);
      }
    }

    /// <summary>
    /// Parses "prefix/pid/handle" (both hex) and opens the source process with PROCESS_DUP_HANDLE.
    /// It duplicates that process's handle into this one with the same access, and closes both
    /// handles on lifetime termination.
    /// </summary>
    private static unsafe void* DeserializeHandleFromChannelName(Lifetime lifetime, [NotNull] string name)
    {
      // An empty name is rejected here before Split, with ArgumentNullException.
      if (name.IsEmpty()) throw new ArgumentNullException(nameof(name));

      var tokens = name.Split('/');
      if (tokens.Length != 3 || tokens[0] != ChannelNameSerializationPrefix)
        throw new ArgumentOutOfRangeException(paramName: nameof(name), actualValue: name, message: "This is not a valid channel name.");

      var processId = uint.Parse(tokens[1], NumberStyles.HexNumber);
      var srcProcessHandle = (void*) ulong.Parse(tokens[2], NumberStyles.HexNumber);

      var hSrcProcess = OpenProcess(0x0040u /* PROCESS_DUP_HANDLE */, 0, processId);

      lifetime.AddAction(() => CloseHandle(hSrcProcess));

      void* hDuplicate;
      if (DuplicateHandle(hSrcProcess, srcProcessHandle, GetCurrentProcess(), &hDuplicate, 0, 0, (uint) DUPLICATE.DUPLICATE_SAME_ACCESS).ToBool() == false || hDuplicate == null || hDuplicate == INVALID_HANDLE_VALUE)
        throw new Exception($"Failed to duplicate the writer end of the {name.QuoteIfNeeded()} pipe.", new Win32Exception());

      var _hPipe = hDuplicate;
      lifetime.AddAction(() =>
      {
        Infra.Imitations.Logger.Catch(text: "Close handle CreateWriter, hPipe.", () =>
        {
          if (CloseHandle(_hPipe) == 0)
          {
            var ex = new Win32Exception();
            throw new InvalidOperationException("Could not close the restored writer handle to the pipe.", ex);
          }
        });
      });
      return hDuplicate;
    }

    #endregion


    #region Implementation

    private static string MakePipeName(string sChannelName)
    {
      return @"\\.\pipe\" + sChannelName;
    }

    /// <summary>
    /// Creates the pipe through an inheritable handle, duplicates it into a non-inheritable one,
    /// closes the inheritable original, and returns only the duplicate.
    /// </summary>
    private static unsafe void* OpenReaderPipe([NotNull] Lifetime lifetime, [NotNull] string sChannelName)
    {
      _ = lifetime ?? throw new ArgumentNullException(nameof(lifetime));
      _ = sChannelName ?? throw new ArgumentNullException(nameof(sChannelName));

      var sa = new SECURITY_ATTRIBUTES {nLength = (uint) sizeof(SECURITY_ATTRIBUTES), bInheritHandle = 1};

      // Inbound only, byte mode, overlapped I/O, at most one instance, and a default timeout of 0.
      var hParentInh = CreateNamedPipeW(
        MakePipeName(sChannelName),
        PIPE_ACCESS.PIPE_ACCESS_INBOUND | 0x00080000u /* FILE_FLAG_FIRST_PIPE_INSTANCE */ | 0x40000000u /* FILE_FLAG_OVERLAPPED */,
        PIPE_TYPE.PIPE_TYPE_BYTE,
        1,
        PipeBufferSize,
        PipeBufferSize,
        0,
        &sa);

      if (hParentInh == null || hParentInh == INVALID_HANDLE_VALUE)
        throw new Exception("Failed to open the reader end of the pipe channel.", new Win32Exception());

      // The lambda captures the variable, and it is set to null after the explicit close below, so
      // this cleanup then skips a second close.
      lifetime.AddAction(() =>
      {
        if (hParentInh != null)
          CloseHandle(hParentInh);
      });

      void* hParentUninh;
      // DuplicateHandle is passed 0 for bInheritHandle, so the returned handle is not inheritable.
      if (DuplicateHandle(GetCurrentProcess(), hParentInh, GetCurrentProcess(), &hParentUninh, 0, 0, (uint) DUPLICATE.DUPLICATE_SAME_ACCESS).ToBool() == false || hParentUninh == null || hParentUninh == INVALID_HANDLE_VALUE)
        throw new Exception(@"Failed to duplicate the reader end of the pipe channel.", new Win32Exception());

      var hParentUninh3 = hParentUninh;
      lifetime.AddAction(() => Infra.Imitations.Logger.Catch(text: $"Close handle in {nameof(OpenReaderPipe)}, {nameof(hParentUninh3)}.", () =>
      {
        if (CloseHandle(hParentUninh3) == 0)
        {
          var ex = new Win32Exception();
          throw new InvalidOperationException("Could not close the uninheritable parent pipe end handle.", ex);
        }
      }));

      var res = hParentUninh;

      var r = CloseHandle(hParentInh);
      hParentInh = null;

      if (r.ToBool() == false)
        throw new Exception($"Failed to close the unwanted handle to the reader end of the pipe channel.", new Win32Exception());

      return res;
    }

    private static unsafe void* OpenWriterPipe(Lifetime lifetime, string sChannelName)
    {
      var sa = new SECURITY_ATTRIBUTES {nLength = (uint) sizeof(SECURITY_ATTRIBUTES), bInheritHandle = 0};
      // OPEN_EXISTING requires the pipe from OpenReaderPipe to exist already; the handle is
      // write-only, non-inheritable and not shared.
      var hChild = CreateFileW(MakePipeName(sChannelName), IoControlCodes.FILE_WRITE_DATA | 0x00100000u /* SYNCHRONIZE */, (uint) FILE_SHARE.NONE, &sa, (uint) FileCreationDisposition.OPEN_EXISTING, (uint) FILE_ATTRIBUTE.FILE_ATTRIBUTE_NORMAL, null);
      if (hChild == null || hChild == INVALID_HANDLE_VALUE)
        throw new Exception($"Failed to open the writer end of the pipe channel.", new Win32Exception());

      var hChild2 = hChild;
      lifetime.AddAction(() => Infra.Imitations.Logger.Catch(text: $"Close handle in {nameof(OpenWriterPipe)}, {nameof(hChild2)}.", () =>
      {
        if (CloseHandle(hChild2) == 0)
        {
          var ex = new Win32Exception();
          throw new InvalidOperationException("Could not close the writer end of the pipe handle.", ex);
        }
      }));

      return hChild;
    }

    /// <summary>
    /// For example, pid 0x1A2B and handle 0x2C4 give "JetNpnmc/00001A2B/00000000000002C4", which
    /// DeserializeHandleFromChannelName splits back into three tokens.
    /// </summary>
    private static unsafe string SerializeHandleToChannelName(void* handle)
    {
      return ChannelNameSerializationPrefix + "/" + GetCurrentProcessId().ToString(format: "X8") + "/" + ((ulong) handle).ToString(format: "X16");
    }

    #endregion
  }
}
