/*
 * Memoises FileSystemPath existence checks in a fixed-size direct-mapped cache. A path that was
 * never stored, or was evicted by a colliding key, is queried again and its result stored.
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
