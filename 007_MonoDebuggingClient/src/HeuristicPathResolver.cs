/*
 * Remembers document paths grouped by file name. For a requested path, it returns the remembered
 * path with the same name that shares the longest common suffix. AddDocumentInfo takes the write
 * lock and GetNearestPath takes the read lock, so lookups may run concurrently with each other but
 * not with an add. Empty paths are ignored on add and yield null on lookup.
 */
using System;
using System.Linq;
using System.Threading;
using JetBrains.Util;
using JetBrains.Util.Concurrency;
using Mono.Debugging.Autofac;

namespace Mono.Debugging.Client
{
    [DebuggerSessionComponent(typeof(DebuggerType))]
    public class HeuristicPathResolver
    {
        private readonly ReaderWriterLockSlim myLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Keys are grouped case-insensitively by file name, and each set holds distinct full
        /// paths. Adding the same path twice therefore keeps one entry.
        /// </summary>
        private readonly OneToSetMap<FileSystemPath, FileSystemPath> myDocumentInfoCache
            = new OneToSetMap<FileSystemPath, FileSystemPath>(OneToSetMapStorageKind.Set,
                                                              FileSystemPathShortNameComparer.Instance,
                                                              FileSystemPathFullNameComparer.Instance
                                                             );

        public FileSystemPath GetNearestPath(FileSystemPath path)
        {
            if (path.IsEmpty) return null;
            using (ReaderWriterLockSlimEx.UsingReadLock(myLock))
            {
                var set = myDocumentInfoCache.GetValuesSafe(path);
                if (CollectionUtil.IsEmpty(set)) return null;

                // Each candidate is scored by CalcValue against the requested path. Sorting on the
                // negated comparison puts the highest score first.
                var pairs = set.Select(x => (value: CalcValue(x, path), path: x)).ToArray();
                ArrayUtil.Sort(pairs, (firstPair, secondPair) => -firstPair.Item1.CompareTo(secondPair.Item1));

                return pairs.First().Item2;
            }
        }

        public void AddDocumentInfo(FileSystemPath path)
        {
            if (path.IsEmpty) return;
            using (ReaderWriterLockSlimEx.UsingWriteLock(myLock))
            {
                myDocumentInfoCache.Add(path, path);
            }
        }

        /// <summary>
        /// Counts matching characters from the end of both paths, treating '/' and '\' as equal,
        /// and stops at the first difference. The comparison is case-sensitive, unlike the key
        /// lookup. Example: "C:\src\a\Foo.cs" against "/build/a/Foo.cs" matches "\a\Foo.cs" and
        /// scores 9. It returns -1 for an empty path.
        /// </summary>
        private static int CalcValue(FileSystemPath first, FileSystemPath second)
        {
            if (first.IsEmpty || second.IsEmpty) return -1;
            var res = 0;
            var minFirst = first.FullPath.Length - 1;
            var minSecond = second.FullPath.Length - 1;
            while (minFirst >= 0 && minSecond >= 0)
            {
                var ch1 = first.FullPath[minFirst--];
                var ch2 = second.FullPath[minSecond--];
                if (ch1 != ch2 && !(ch1 == '/' && ch2 == '\\') && !(ch1 == '\\' && ch2 == '/')) break;
                res++;
            }

            return res;
        }
    }
}
