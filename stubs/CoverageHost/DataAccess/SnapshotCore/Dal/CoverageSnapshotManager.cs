// Stand-in for the coverage snapshot storage (the snapshot format's data access): a snapshot stored in files is its
// index file and the data files that share its name.
using System.IO;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;
using JetBrains.Profiler.Snapshot.Interface.Storage;

namespace JetBrains.dotCover.DataAccess.SnapshotCore.Dal
{
  public class CoverageSnapshotManager : ICoverageSnapshotManager
  {
    public bool TryDelete(IStorageDescriptor storage)
    {
      if (!(storage is FileSystemStorageDescriptor files) || !files.IndexFile.ExistsFile)
        return false;
      var folder = Path.GetDirectoryName(files.IndexFile.FullPath);
      foreach (var file in Directory.GetFiles(folder, Path.GetFileNameWithoutExtension(files.IndexFile.FullPath) + ".*"))
        File.Delete(file);
      return true;
    }
  }
}
