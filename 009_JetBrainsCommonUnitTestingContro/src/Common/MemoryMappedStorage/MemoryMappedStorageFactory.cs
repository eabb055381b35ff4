using System;
using System.IO;
using JetBrains.Lifetimes;
using Microsoft.Win32.SafeHandles;

namespace JetBrains.Common.MemoryMappedStorage
{
  /// <summary>
  /// Opens storages in a file given by a handle. The handle stays owned by the caller; the storage
  /// stops using it when its lifetime ends.
  /// </summary>
  public static class MemoryMappedStorageFactory
  {
    /// <summary>
    /// Writes a new, empty storage at the offset.
    /// </summary>
    public static IMemoryMappedStorage Create(Lifetime lifetime, SafeFileHandle handle, long offset)
    {
      var stream = OpenStream(lifetime, handle, FileAccess.ReadWrite);
      var writer = new BinaryWriter(stream);
      stream.Seek(offset, SeekOrigin.Begin);
      writer.Write(StorageFormat.Magic);
      writer.Write(StorageFormat.Version);
      writer.Flush();
      return new MemoryMappedStorageWriter(lifetime, stream, offset + StorageFormat.HeaderSize, 0);
    }

    /// <summary>
    /// Opens the storage at the offset to append to it, as a second writer does after the first one
    /// has let it go.
    /// </summary>
    public static IMemoryMappedStorage Open(Lifetime lifetime, SafeFileHandle handle, long offset)
    {
      var reader = (ReadonlyMemoryMappedStorage) OpenRead(lifetime, handle, offset) ?? throw new InvalidDataException("No storage in the file");
      var scan = reader.Scanner.Refresh();
      var stream = OpenStream(lifetime, handle, FileAccess.ReadWrite);
      return new MemoryMappedStorageWriter(lifetime, stream, scan.EndOffset, scan.LastSectionId, reader.Scanner);
    }

    /// <summary>
    /// Null when the file holds no storage header at the offset yet.
    /// </summary>
    public static IReadonlyMemoryMappedStorage OpenRead(Lifetime lifetime, SafeFileHandle handle, long offset)
    {
      var stream = OpenStream(lifetime, handle, FileAccess.Read);
      var scanner = new StorageScanner(stream, offset);
      lifetime.OnTermination(scanner.Dispose);
      if (!scanner.HasValidHeader())
        return null;
      return new ReadonlyMemoryMappedStorage(scanner);
    }

    private static FileStream OpenStream(Lifetime lifetime, SafeFileHandle handle, FileAccess access)
    {
      if (handle == null) throw new ArgumentNullException(nameof(handle));
      // A second SafeFileHandle over the same handle that does not own it, so disposing the stream
      // leaves the caller's handle open.
      var stream = new FileStream(new SafeFileHandle(handle.DangerousGetHandle(), false), access, 1);
      lifetime.OnTermination(stream.Dispose);
      return stream;
    }
  }
}
