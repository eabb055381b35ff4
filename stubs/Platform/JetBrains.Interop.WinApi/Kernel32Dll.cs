// Stand-in for the maker's Windows API interop library (JetBrains.Interop.WinApi.Kernel32Dll, Constants,
// FILE_DISPOSITION_INFORMATION): the file calls of kernel32. On Windows they go to kernel32; elsewhere a file is
// created through the runtime's own file API and its handle returned, and delete-on-close deletes the file's name at
// once, which leaves the open file readable and writable until its last handle closes, as on Windows.
// The process calls (OpenProcess, CloseHandle, IsWow64Process) go to kernel32 and exist on Windows only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using JetBrains.Util;

namespace JetBrains.Interop.WinApi
{
  public static class Constants
  {
    public const uint GENERIC_READ = 0x80000000u;
    public const uint GENERIC_WRITE = 0x40000000u;
    public const uint DELETE = 0x00010000u;
    public const uint FILE_SHARE_READ = 0x1u;
    public const uint FILE_SHARE_WRITE = 0x2u;
    public const uint CREATE_NEW = 1u;
    public const uint FILE_ATTRIBUTE_NORMAL = 0x80u;

    public enum FILE_INFO_BY_HANDLE_CLASS
    {
      FileDispositionInfo = 4
    }

    [Flags]
    public enum DUPLICATE : uint
    {
      DUPLICATE_SAME_ACCESS = 2
    }
  }

  [StructLayout(LayoutKind.Sequential)]
  public struct FILE_DISPOSITION_INFORMATION
  {
    [MarshalAs(UnmanagedType.U1)] public bool DeleteFile;
  }

  public static unsafe class Kernel32Dll
  {
    private static readonly Dictionary<IntPtr, string> ourCreatedFiles = new Dictionary<IntPtr, string>();

    public static void* CreateFileW(string fileName, uint desiredAccess, uint shareMode, void* securityAttributes,
      uint creationDisposition, uint flagsAndAttributes, void* templateFile)
    {
      if (PlatformUtil.IsRunningUnderWindows)
        return Native.CreateFileW(fileName, desiredAccess, shareMode, securityAttributes, creationDisposition, flagsAndAttributes, templateFile);

      try
      {
        var access = (desiredAccess & Constants.GENERIC_WRITE) != 0 ? FileAccess.ReadWrite : FileAccess.Read;
        var share = FileShare.Delete
                    | ((shareMode & Constants.FILE_SHARE_READ) != 0 ? FileShare.Read : 0)
                    | ((shareMode & Constants.FILE_SHARE_WRITE) != 0 ? FileShare.Write : 0);
        var mode = creationDisposition == Constants.CREATE_NEW ? FileMode.CreateNew : FileMode.OpenOrCreate;
        var stream = new FileStream(fileName, mode, access, share);
        var handle = stream.SafeFileHandle.DangerousGetHandle();
        // The handle now belongs to the caller: the stream must neither close it nor be finalized with it.
        stream.SafeFileHandle.SetHandleAsInvalid();
        GC.SuppressFinalize(stream);
        lock (ourCreatedFiles) ourCreatedFiles[handle] = fileName;
        return handle.ToPointer();
      }
      catch (IOException)
      {
        return new IntPtr(-1).ToPointer();
      }
    }

    /// <summary>Nonzero on success.</summary>
    public static int SetFileInformationByHandle(void* file, Constants.FILE_INFO_BY_HANDLE_CLASS fileInformationClass,
      void* fileInformation, uint bufferSize)
    {
      if (PlatformUtil.IsRunningUnderWindows)
        return Native.SetFileInformationByHandle(file, fileInformationClass, fileInformation, bufferSize);

      if (fileInformationClass != Constants.FILE_INFO_BY_HANDLE_CLASS.FileDispositionInfo)
        return 0;
      string fileName;
      lock (ourCreatedFiles)
        if (!ourCreatedFiles.TryGetValue(new IntPtr(file), out fileName))
          return 0;
      if (((FILE_DISPOSITION_INFORMATION*) fileInformation)->DeleteFile)
        File.Delete(fileName);
      return 1;
    }

    /// <summary>Nonzero on success. Handles of other processes can be had on Windows only.</summary>
    public static int DuplicateHandle(void* sourceProcess, void* sourceHandle, void* targetProcess, void** targetHandle,
      uint desiredAccess, int inheritHandle, Constants.DUPLICATE options)
    {
      if (PlatformUtil.IsRunningUnderWindows)
        return Native.DuplicateHandle(sourceProcess, sourceHandle, targetProcess, targetHandle, desiredAccess, inheritHandle, options);
      return 0;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern void* OpenProcess(uint dwDesiredAccess, int bInheritHandle, uint dwProcessId);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern int CloseHandle(void* hObject);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern int IsWow64Process(void* hProcess, out int wow64Process);

    private static class Native
    {
      [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
      public static extern void* CreateFileW(string fileName, uint desiredAccess, uint shareMode, void* securityAttributes,
        uint creationDisposition, uint flagsAndAttributes, void* templateFile);

      [DllImport("kernel32.dll", SetLastError = true)]
      public static extern int SetFileInformationByHandle(void* file, Constants.FILE_INFO_BY_HANDLE_CLASS fileInformationClass,
        void* fileInformation, uint bufferSize);

      [DllImport("kernel32.dll", SetLastError = true)]
      public static extern int DuplicateHandle(void* sourceProcess, void* sourceHandle, void* targetProcess, void** targetHandle,
        uint desiredAccess, int inheritHandle, Constants.DUPLICATE options);
    }
  }
}
