/*
 * Treats two FileSystemPath values as equal when their last name components match, compared
 * ordinally and ignoring case. For example, /a/Foo.cs equals /b/foo.CS. The hash uses the same
 * rule, so it agrees with equality. HeuristicPathResolver uses it to group paths by file name.
 */
using System;
using System.Collections.Generic;
using JetBrains.Util;

namespace Mono.Debugging.Client
{
    public class FileSystemPathShortNameComparer : IEqualityComparer<FileSystemPath>
    {
        public static readonly FileSystemPathShortNameComparer Instance = new FileSystemPathShortNameComparer();

        public int Compare(FileSystemPath x, FileSystemPath y)
        {
            return StringComparer.OrdinalIgnoreCase.Compare(x.Name, y.Name);
        }

        public bool Equals(FileSystemPath x, FileSystemPath y)
        {
            return Compare(x, y) == 0;
        }

        public int GetHashCode(FileSystemPath obj)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Name);
        }
    }
}
