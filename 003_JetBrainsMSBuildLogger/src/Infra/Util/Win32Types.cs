using System;

namespace JetBrains.MSBuild.Logger.Infra.Util
{
  internal unsafe struct OVERLAPPED
  {
    internal UIntPtr Internal;
    internal UIntPtr InternalHigh;
    internal uint Offset;
    internal uint OffsetHigh;
    internal void* hEvent;
  }

  internal unsafe struct SECURITY_ATTRIBUTES
  {
    internal uint nLength;
    internal void* lpSecurityDescriptor;
    internal int bInheritHandle;
  }

  internal enum WinError : uint
  {
    NO_ERROR = 0,
    ERROR_BROKEN_PIPE = 109,
    ERROR_NO_DATA = 232,
    ERROR_PIPE_NOT_CONNECTED = 233,
    ERROR_PIPE_CONNECTED = 535,
    ERROR_PIPE_LISTENING = 536,
    ERROR_OPERATION_ABORTED = 995,
    ERROR_IO_INCOMPLETE = 996,
    ERROR_IO_PENDING = 997,
    ERROR_NOT_FOUND = 1168
  }

  internal enum DUPLICATE : uint
  {
    DUPLICATE_SAME_ACCESS = 2
  }

  internal enum FILE_SHARE : uint
  {
    NONE = 0
  }

  internal enum FileCreationDisposition : uint
  {
    OPEN_EXISTING = 3
  }

  internal enum FILE_ATTRIBUTE : uint
  {
    FILE_ATTRIBUTE_NORMAL = 0x80
  }

  /// <summary>
  /// The thread pool's wait callback: the context and whether the wait timed out.
  /// </summary>
  internal unsafe delegate void WAITORTIMERCALLBACK(void* lpParameter, byte TimerOrWaitFired);

  /// <summary>
  /// The thread-pool I/O completion callback (PTP_WIN32_IO_CALLBACK). It lives in this namespace so
  /// that it binds before System.Threading.IoCompletionCallback.
  /// </summary>
  internal unsafe delegate void IoCompletionCallback(void* Instance, void* Context, void* Overlapped, uint IoResult, UIntPtr NumberOfBytesTransferred, void* Io);
}
