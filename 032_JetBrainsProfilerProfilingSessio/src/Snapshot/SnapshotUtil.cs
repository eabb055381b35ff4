using System.IO;
using JetBrains.Application.Progress;
using JetBrains.Util;

namespace JetBrains.Profiler.Snapshot
{
  public static class SnapshotUtil
  {
    /// <summary>The size of the snapshot: its index file's and those of the files beside it with the same name; 0 when it is gone.</summary>
    public static long GetLength(IProgressIndicator progress, FileSystemPath snapshot)
    {
      var folder = Path.GetDirectoryName(snapshot.FullPath);
      if (folder == null || !Directory.Exists(folder))
        return 0;
      long length = 0;
      foreach (var file in Directory.GetFiles(folder, Path.GetFileNameWithoutExtension(snapshot.FullPath) + ".*"))
        length += new FileInfo(file).Length;
      return length;
    }
  }
}

namespace JetBrains.Profiler.Snapshot.Storage
{
  /// <summary>The snapshot's storage; files import this namespace only.</summary>
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Profiler.PdbSupport
{
  /// <summary>The profiler's symbol support; files import this namespace only.</summary>
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Profiler.Core.ProcessEnvironment
{
  /// <summary>The profiled process's environment; files import this namespace only.</summary>
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Profiler.ProfilingSessions.Core
{
  /// <summary>The session's view of the profiler cores; its classes that need data pipes are in the IDE bridge's assembly.</summary>
  internal static class NamespaceMarker
  {
  }
}
