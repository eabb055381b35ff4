/*
 * Caches, per path, whether a file system path is a file, a directory or missing, so repeated
 * checks do not touch the disk again. The extension class turns that result into boolean checks
 * for FileSystemPath or string inputs.
 */
using System;
using System.Collections.Concurrent;
using JetBrains.Annotations;
using JetBrains.Util;
using Mono.Debugging.Autofac;

namespace Mono.Debugging.Client
{
  [DebuggerSessionComponent]
  public class FileExistenceCache : IFileExistenceCache
  {
    private readonly ILogger myLogger;
    private readonly ConcurrentDictionary<FileSystemPath, FileSystemPath.Existence> myCache;

    public FileExistenceCache([NotNull] ILogger logger)
    {
      myLogger = logger;
      myCache = new ConcurrentDictionary<FileSystemPath, FileSystemPath.Existence>();
    }

    public FileSystemPath.Existence Exists(FileSystemPath path)
    {
      // The first result for a path is kept for the cache's lifetime, including Missing results
      // caused by errors; later changes on disk are not seen.
      return myCache.GetOrAdd(path, p =>
      {
        try
        {
          // Empty, relative or OS-invalid paths count as Missing without a disk check.
          return !p.IsEmpty && p.IsAbsolute && p.IsValidOnCurrentOS
            ? p.Exists
            : FileSystemPath.Existence.Missing;
        }
        catch (Exception e)
        {
          myLogger.Error(e, $"Failed to check whether the path exists: {p}");
          return FileSystemPath.Existence.Missing;
        }
      });
    }
  }

  /// <summary>
  /// Each helper compares the cached Existence with one expected value.
  /// </summary>
  public static class FileExistenceCacheUtil
  {
    public static bool ExistsFile([NotNull] this IFileExistenceCache cache, [NotNull] FileSystemPath path)
    {
      return cache.Exists(path) == FileSystemPath.Existence.File;
    }

    public static bool ExistsDirectory([NotNull] this IFileExistenceCache cache, [NotNull] FileSystemPath path)
    {
      return cache.Exists(path) == FileSystemPath.Existence.Directory;
    }

    public static bool Missing([NotNull] this IFileExistenceCache cache, [NotNull] FileSystemPath path)
    {
      return cache.Exists(path) == FileSystemPath.Existence.Missing;
    }

    /// <summary>
    /// String overloads parse with TryParse, then go through the same cache and its Missing rule
    /// for empty or relative paths.
    /// </summary>
    public static bool ExistsFile([NotNull] this IFileExistenceCache cache, [NotNull] string path)
    {
      return cache.Exists(FileSystemPath.TryParse(path)) == FileSystemPath.Existence.File;
    }

    public static bool ExistsDirectory([NotNull] this IFileExistenceCache cache, [NotNull] string path)
    {
      return cache.Exists(FileSystemPath.TryParse(path)) == FileSystemPath.Existence.Directory;
    }

    public static bool Missing([NotNull] this IFileExistenceCache cache, [NotNull] string path)
    {
      return cache.Exists(FileSystemPath.TryParse(path)) == FileSystemPath.Existence.Missing;
    }
  }
}
