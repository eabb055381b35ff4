/*
 * Answers whether a path exists and caches each answer in a cache of the given size, so repeated
 * queries can skip the file-system check.
 */
using JetBrains.Util;
using JetBrains.Util.Caches;

namespace Mono.Debugging.Client
{
  public class FileExistenceCache : IFileExistenceCache
  {
    private readonly DirectMappedCache<FileSystemPath, FileSystemPath.Existence> cache;

    public FileExistenceCache(int cacheSize)
    {
      cache = new DirectMappedCache<FileSystemPath, FileSystemPath.Existence>(cacheSize);
    }


    public FileSystemPath.Existence Exists(FileSystemPath path) => cache.GetOrCreate(path, p => p.Exists);
  }
}
