/*
 * Creates uniquely named temporary files for memory-mapped storage and marks each one for deletion
 * once its handles close. CreateStreamingHandle passes a random file name generator and a
 * CreateFileW-based creator to CreateHandle. CreateHandle retries with fresh names until one
 * creation succeeds or the attempt limit runs out. SetDeleteOnClose then sets the file's delete
 * disposition through SetFileInformationByHandle.
 */
using System;
using System.ComponentModel;
using System.IO;
using JetBrains.Annotations;
using JetBrains.Interop.WinApi;
using JetBrains.Util;
using Microsoft.Win32.SafeHandles;
using static JetBrains.Interop.WinApi.Constants;

namespace DORSANEX.Plugin.Implementation.Etw
{
	public partial class StreamingHandleFactory
	{
		/// <summary>
		/// Total creation attempts, including the first, before CreateHandle gives up.
		/// </summary>
		private const uint MaxAttempts = 16;
		private static readonly Random ourRandom = new Random();

		public static unsafe SafeFileHandle CreateStreamingHandle([NotNull] FileSystemPath dir)
		{
			var handle = CreateHandle(dir, () => GenerateFilename("mms"),
				file =>
				{
					// CREATE_NEW makes the call fail if the name already exists, so a name clash
					// becomes an exception and another attempt. DELETE access is requested because
					// setting the delete disposition on a handle requires it.
					var tempHandle = new SafeFileHandle((IntPtr) Kernel32Dll.CreateFileW(file.FileAccessPath,
						0xC0010000u /* GENERIC_READ | GENERIC_WRITE | DELETE */,
						3u /* FILE_SHARE_READ | FILE_SHARE_WRITE */, null,
						1u /* CREATE_NEW */, 128u /* FILE_ATTRIBUTE_NORMAL */, null), true);

					// The parameterless Win32Exception captures the last Win32 error, and
					// CreateHandle uses that inner message in its final error.
					if (tempHandle.IsInvalid)
						throw new IOException("Can't create mms file", new Win32Exception());

					return tempHandle;
				});
			// Marks the file for deletion when every handle to it is closed, so the temporary file
			// is removed with its last user.
			SetDeleteOnClose(handle, true);
			return handle;
		}

		[NotNull]
		private static string GenerateFilename([NotNull] string extWithoutDot)
		{
			if (extWithoutDot == null) throw new ArgumentNullException(nameof(extWithoutDot));
			return "jb.dorsanex." + GenerateRandomString() + "." + extWithoutDot;
		}

		[NotNull]
		private static SafeFileHandle CreateHandle([NotNull] FileSystemPath dir,
			[NotNull] Func<string> generateUniquePair,
			[NotNull] Func<FileSystemPath, SafeFileHandle> creator)
		{
			if (dir == null) throw new ArgumentNullException(nameof(dir));
			if (generateUniquePair == null) throw new ArgumentNullException(nameof(generateUniquePair));
			if (creator == null) throw new ArgumentNullException(nameof(creator));

			// Relative directories are rejected, and a missing directory is created before any
			// attempt.
			if (!dir.IsAbsolute)
				throw new ArgumentException(nameof(dir));
			if (!dir.ExistsDirectory)
				dir.CreateDirectory();

			var counter = MaxAttempts;
			while (true)
			{
				// A new name is generated on each pass, so a retry does not repeat a name that
				// clashed.
				var file = dir / generateUniquePair();
				SafeFileHandle handle;
				try
				{
					handle = creator(file);
				}
				catch (Exception e)
				{
					// Any exception from the creator counts as one failed attempt. Example: with
					// 16 attempts, the first fifteen failures are swallowed and the sixteenth
					// throws, wrapping the last exception and adding its Win32 message when one is
					// available.
					if (--counter == 0)
					{
						var innerWin = e.InnerException as Win32Exception;
						var msg = innerWin?.Message;
						throw new Exception(msg != null
							? $"Failed to create core file {file.QuoteIfNeeded()}. {msg}"
							: $"Failed to create core file {file.QuoteIfNeeded()}.", e);
					}

					continue;
				}

				return handle;
			}
		}

		/// <summary>
		/// Passing true marks the file for deletion on close. A zero result throws IOException
		/// carrying the last Win32 error.
		/// </summary>
		public static unsafe void SetDeleteOnClose(SafeFileHandle handle, bool deleteFile)
		{
			FILE_DISPOSITION_INFORMATION fileDisposition = new FILE_DISPOSITION_INFORMATION
			{
				DeleteFile = deleteFile
			};
			var result = Kernel32Dll.SetFileInformationByHandle(
				handle.DangerousGetHandle().ToPointer(),
				FILE_INFO_BY_HANDLE_CLASS.FileDispositionInfo,
				&fileDisposition, (uint) sizeof(FILE_DISPOSITION_INFORMATION));
			if (result == 0u)
				throw new IOException("Can't set file disposition info", new Win32Exception());
		}
	}
}
