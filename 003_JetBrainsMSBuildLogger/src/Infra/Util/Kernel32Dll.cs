/*
 * P/Invoke declarations for the kernel32 functions behind named pipes, overlapped I/O, thread pool
 * I/O, events, waits and handle duplication. Handles and structures are passed as raw pointers, so
 * callers need unsafe code. They must keep buffers and OVERLAPPED blocks at fixed addresses for
 * the whole asynchronous operation. For functions declared with SetLastError, callers read the
 * Win32 error with Marshal.GetLastWin32Error right after a zero or failing result. The thread pool
 * I/O functions return nothing, so there is no error to read.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace JetBrains.MSBuild.Logger.Infra.Util
{
  /// <summary>
  /// The kernel32 functions the Windows pipe channel and reader call. BOOL results are ints.
  /// </summary>
  internal static unsafe class Kernel32Dll
  {
    private const string Kernel32 = "kernel32.dll";

    [DllImport(Kernel32, SetLastError = true)]
    internal static extern int CancelIoEx(void* hFile, OVERLAPPED* lpOverlapped);

    [DllImport(Kernel32)]
    internal static extern void CancelThreadpoolIo(void* pio);

    [DllImport(Kernel32, SetLastError = true)]
    internal static extern int CloseHandle(void* hObject);

    [DllImport(Kernel32)]
    internal static extern void CloseThreadpoolIo(void* pio);

    [DllImport(Kernel32, SetLastError = true)]
    internal static extern int ConnectNamedPipe(void* hNamedPipe, OVERLAPPED* lpOverlapped);

    /// <summary>
    /// CharSet.Unicode matches the W entry points, so string parameters are marshalled as UTF-16.
    /// </summary>
    [DllImport(Kernel32, SetLastError = true, CharSet = CharSet.Unicode)]
    internal static extern void* CreateEventW(SECURITY_ATTRIBUTES* lpEventAttributes, int bManualReset, int bInitialState, string lpName);

    /// <summary>
    /// On failure this returns INVALID_HANDLE_VALUE, not null.
    /// </summary>
    [DllImport(Kernel32, SetLastError = true, CharSet = CharSet.Unicode)]
    internal static extern void* CreateFileW(string lpFileName, uint dwDesiredAccess, uint dwShareMode, SECURITY_ATTRIBUTES* lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, void* hTemplateFile);

    /// <summary>
    /// Like CreateFileW, this signals failure with INVALID_HANDLE_VALUE.
    /// </summary>
    [DllImport(Kernel32, SetLastError = true, CharSet = CharSet.Unicode)]
    internal static extern void* CreateNamedPipeW(string lpName, uint dwOpenMode, uint dwPipeMode, uint nMaxInstances, uint nOutBufferSize, uint nInBufferSize, uint nDefaultTimeOut, SECURITY_ATTRIBUTES* lpSecurityAttributes);

    /// <summary>
    /// Returns null on failure.
    /// </summary>
    [DllImport(Kernel32, SetLastError = true)]
    internal static extern void* CreateThreadpoolIo(void* fl, void* pfnio, void* pv, void* pcbe);

    [DllImport(Kernel32, SetLastError = true)]
    internal static extern int DuplicateHandle(void* hSourceProcessHandle, void* hSourceHandle, void* hTargetProcessHandle, void** lpTargetHandle, uint dwDesiredAccess, int bInheritHandle, uint dwOptions);

    /// <summary>
    /// Returns a pseudo-handle, which needs no CloseHandle.
    /// </summary>
    [DllImport(Kernel32)]
    internal static extern void* GetCurrentProcess();

    [DllImport(Kernel32)]
    internal static extern uint GetCurrentProcessId();

    /// <summary>
    /// With fWait nonzero, the call blocks until the operation has finished.
    /// </summary>
    [DllImport(Kernel32, SetLastError = true)]
    internal static extern int GetOverlappedResult(void* hFile, OVERLAPPED* lpOverlapped, uint* lpNumberOfBytesTransferred, int fWait);

    [DllImport(Kernel32, SetLastError = true)]
    internal static extern void* OpenProcess(uint dwDesiredAccess, int bInheritHandle, uint dwProcessId);

    [DllImport(Kernel32, SetLastError = true)]
    internal static extern int ReadFile(void* hFile, void* lpBuffer, uint nNumberOfBytesToRead, uint* lpNumberOfBytesRead, OVERLAPPED* lpOverlapped);

    [DllImport(Kernel32, SetLastError = true)]
    internal static extern int RegisterWaitForSingleObject(void** phNewWaitObject, void* hObject, void* Callback, void* Context, uint dwMilliseconds, uint dwFlags);

    [DllImport(Kernel32, SetLastError = true)]
    internal static extern int SetFileCompletionNotificationModes(void* FileHandle, byte Flags);

    /// <summary>
    /// StartThreadpoolIo has to precede every overlapped call on the handle. If that call fails
    /// without going pending, CancelThreadpoolIo must balance it.
    /// </summary>
    [DllImport(Kernel32)]
    internal static extern void StartThreadpoolIo(void* pio);

    [DllImport(Kernel32, SetLastError = true)]
    internal static extern int UnregisterWaitEx(void* WaitHandle, void* CompletionEvent);

    [DllImport(Kernel32)]
    internal static extern void WaitForThreadpoolIoCallbacks(void* pio, int fCancelPendingCallbacks);

    /// <summary>
    /// Unlike the others, this takes the handle as IntPtr, the data as a managed array, and a
    /// NativeOverlapped.
    /// </summary>
    [DllImport(Kernel32, SetLastError = true)]
    internal static extern int WriteFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite, uint* lpNumberOfBytesWritten, NativeOverlapped* lpOverlapped);
  }
}
