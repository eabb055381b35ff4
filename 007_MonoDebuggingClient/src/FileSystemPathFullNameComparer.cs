/*
 * Equality comparer that defers to FileSystemPath's == operator and its GetHashCode.
 * HeuristicPathResolver uses it to decide whether stored paths are the same.
 */
using System.Collections.Generic;
using JetBrains.Util;

namespace Mono.Debugging.Client
{
    public class FileSystemPathFullNameComparer : IEqualityComparer<FileSystemPath>
    {
        public static readonly FileSystemPathFullNameComparer Instance = new FileSystemPathFullNameComparer();

        public bool Equals(FileSystemPath x, FileSystemPath y)
        {
            return x == y;
        }

        public int GetHashCode(FileSystemPath obj)
        {
            return obj.GetHashCode();
        }
    }
}
