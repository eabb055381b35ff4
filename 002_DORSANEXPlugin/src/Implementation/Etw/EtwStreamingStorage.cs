/*
 * Creates a temporary file in the system temp directory, ties disposal of its handle to the given
 * lifetime, and sets the file up as memory-mapped storage with one section. The file handle is the
 * only thing this class keeps and exposes.
 */
using System.IO;
using DORSANEX.Plugin.Interfaces;
using JetBrains.Common.MemoryMappedStorage;
using JetBrains.Lifetimes;
using JetBrains.Util;
using Microsoft.Win32.SafeHandles;

namespace DORSANEX.Plugin.Implementation.Etw
{
	public class EtwStreamingStorage : IEtwStreamingStorage
	{
		public EtwStreamingStorage(Lifetime lifetime)
		{
			StorageFileHandle = StreamingHandleFactory.CreateStreamingHandle(
				FileSystemPath.Parse(Path.GetTempPath(), FileSystemPathInternStrategy.INTERN));
			lifetime.OnTermination(() => StorageFileHandle.Dispose());

			// The storage object and its section are created under a short lifetime that ends with
			// this block. The file handle outlives them and is closed only when the outer lifetime
			// terminates.
			using (var tempLifetime = new LifetimeDefinition())
			{
				var storage = MemoryMappedStorageFactory.Create(tempLifetime.Lifetime, StorageFileHandle, 0);
				storage.CreateSection(tempLifetime.Lifetime, 0, 0);
			}
		}

		public SafeFileHandle StorageFileHandle { get; }
	}
}
