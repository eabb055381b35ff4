/*
 * Windows handle helpers. One copies a handle from one process into another with the same access.
 * The other creates a uniquely named ".mms" file in a directory and marks it delete-on-close.
 * CreateStreamingHandle pairs a random name generator with a CREATE_NEW file creator and hands
 * both to CreateHandle, which retries with fresh names. CREATE_NEW makes a name collision fail
 * instead of opening an existing file, and that failure starts the next attempt.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using JetBrains.Annotations;
using JetBrains.Interop.WinApi;
using JetBrains.Util;
using Microsoft.Win32.SafeHandles;

namespace DORSANEX.Plugin.Implementation.Util
{
  public static partial class Handles
  {
    private static readonly Random ourRandom = new Random();
    /// <summary>
    /// Number of names tried before CreateHandle gives up. The counter is decremented before the
    /// check, so the creator runs exactly 16 times.
    /// </summary>
    private const uint MaxAttempts = 16;

    /// <summary>
    /// Returns the handle value as seen inside the destination process. It returns null when
    /// duplication fails after the destination process has exited, and throws for any other
    /// failure.
    /// </summary>
    public static unsafe IntPtr? DuplicateHandle([NotNull] Process srcProcess, IntPtr srcHandle, [NotNull] Process dstProcess)
    {
      if (srcProcess == null) throw new ArgumentNullException("srcProcess");
      if (dstProcess == null) throw new ArgumentNullException("dstProcess");

      void* duplicatedHandle;

      var result = Kernel32Dll.DuplicateHandle(
        srcProcess.Handle.ToPointer(),
        srcHandle.ToPointer(),
        dstProcess.Handle.ToPointer(),
        &duplicatedHandle,
        0,
        0,
        Constants.DUPLICATE.DUPLICATE_SAME_ACCESS);
      if (result == 0)
      {
        // The Win32Exception is built right after the call so it captures the last error before
        // the HasExited query can overwrite it.
        var error = new Win32Exception();
        if (dstProcess.HasExited) return null;
        throw new InvalidOperationException("Can't duplicate handle", error);
      }

      return new IntPtr(duplicatedHandle);
    }

    public static unsafe Tuple<SafeFileHandle, FileSystemPath> CreateStreamingHandle([NotNull] FileSystemPath dir, int processId)
    {
      var snapshotFileNameGenerator = new Func<string>(() => GenerateFilename(processId, "mms"));

      var snapshotFileCreator = new Func<FileSystemPath, SafeFileHandle>(file =>
      {
        var snapshotHandle = new SafeFileHandle((IntPtr) Kernel32Dll.CreateFileW(
          file.FileAccessPath,
          Constants.GENERIC_READ | Constants.GENERIC_WRITE | Constants.DELETE, // required for SetDeleteOnClose
          Constants.FILE_SHARE_READ | Constants.FILE_SHARE_WRITE, // required to read .mms by spooler
          null,
          Constants.CREATE_NEW,
          Constants.FILE_ATTRIBUTE_NORMAL, // required for mappings
          null), true);

        if (snapshotHandle.IsInvalid)
          throw new IOException("Can't create snapshot file", new Win32Exception());

        return snapshotHandle;
      });

      var result = CreateHandle(dir, snapshotFileNameGenerator, snapshotFileCreator);
      // Delete-on-close is set on the handle only after the file exists, so the file is removed
      // once the handle is closed.
      SetDeleteOnClose(result.Item1, true);

      return result;
    }

    public static unsafe void SetDeleteOnClose(SafeFileHandle handle, bool deleteFile)
    {
      // Does nothing off Windows.
      if (!PlatformUtil.IsRunningUnderWindows)
        return;

      var disposition = new FILE_DISPOSITION_INFORMATION { DeleteFile = deleteFile };
      var result = Kernel32Dll.SetFileInformationByHandle(
        handle.DangerousGetHandle().ToPointer(),
        Constants.FILE_INFO_BY_HANDLE_CLASS.FileDispositionInfo,
        &disposition,
        (uint) sizeof (FILE_DISPOSITION_INFORMATION));
      if (result == 0)
        throw new IOException("Can't set file disposition info", new Win32Exception());
    }

    private static string GenerateFilename(int processId, [NotNull] string extWithoutDot)
    {
      if (extWithoutDot == null) throw new ArgumentNullException("extWithoutDot");
      // Names follow "jb.<pid>.<random>.<ext>". The process id is cast unchecked to uint, so -1
      // appears as 4294967295.
      return string.Format("jb.{0}.{1}.{2}", unchecked((uint) processId), GenerateRandomString(), extWithoutDot);
    }

    [Obsolete("Do not call, should be deleted shortly")]
    public static string GenerateStreamingFilename(int processId)
    {
      return GenerateFilename(processId, "mms");
    }

    private static Tuple<SafeFileHandle, FileSystemPath> CreateHandle(
        [NotNull] FileSystemPath dir,
        [NotNull] Func<string> generateUniquePair,
        [NotNull] Func<FileSystemPath, SafeFileHandle> creator)
    {
      if (dir == null) throw new ArgumentNullException("dir");
      if (generateUniquePair == null) throw new ArgumentNullException("generateUniquePair");
      if (creator == null) throw new ArgumentNullException("creator");

      // A relative directory is rejected, and a missing one is created before any file is
      // attempted.
      if (!dir.IsAbsolute)
        throw new ArgumentException("dir");
      if (!dir.ExistsDirectory)
        dir.CreateDirectory();

      var attemptNumber = MaxAttempts;

      while (true)
      {
        // Each attempt asks for a fresh name. Any exception from the creator counts as one failed
        // attempt.
        var path = dir / generateUniquePair();

        try
        {
          return Tuple.Create(creator(path), path);
        }
        catch (Exception e)
        {
          if (--attemptNumber == 0)
          {
            // The creator wraps a Win32Exception as the inner exception, and its message is added
            // to the final error when present.
            var win32Exception = e.InnerException as Win32Exception;
            var win32Details = win32Exception != null ? win32Exception.Message : null;
            throw new ApplicationException(
              win32Details != null
              ? "Failed to create core file {0}. {1}".FormatEx(path.QuoteIfNeeded(), win32Details)
              : "Failed to create core file {0}.".FormatEx(path.QuoteIfNeeded()),
              e);
          }
        }
      }
    }
  }
}
