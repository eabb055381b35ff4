using JetBrains.Util;

namespace JetBrains.Profiler.Snapshot.Interface.Storage
{
  /// <summary>
  /// Where a snapshot is stored.
  /// </summary>
  public interface IStorageDescriptor
  {
  }

  /// <summary>
  /// A snapshot stored in files: its index file and the data files beside it.
  /// </summary>
  public class FileSystemStorageDescriptor : IStorageDescriptor
  {
    public FileSystemStorageDescriptor(FileSystemPath indexFile)
    {
      IndexFile = indexFile;
    }

    public FileSystemPath IndexFile { get; }

    public override string ToString() => IndexFile.FullPath;
  }
}
