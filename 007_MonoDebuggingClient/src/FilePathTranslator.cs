/*
 * Maps file paths between symbol-side and real-side locations using registered root pairs keyed by
 * symbol root. In both directions the input is returned unchanged if condition accepts it.
 * Otherwise every pair whose relevant root prefixes the input has that root swapped for the other.
 * The first candidate that condition accepts is returned, or null if none is.
 */
using System;
using System.Collections.Generic;
using JetBrains.Util;

namespace Mono.Debugging.Client
{
    public class FilePathTranslator : IFilePathTranslator
    {
        private readonly Dictionary<FileSystemPath, FileSystemPath> myRemappingLocationRoots = new Dictionary<FileSystemPath, FileSystemPath>();

        public virtual FileSystemPath TranslateRealPath(FileSystemPath filename, Func<FileSystemPath, bool> condition)
        {
            if (condition(filename)) return filename;
            foreach (var pair in this.myRemappingLocationRoots)
            {
                var key = pair.Key;
                var value = pair.Value;
                if (filename.StartsWith(value))
                {
                    // Example: with symbol root /build and real root /src, the real path
                    // /src/a/b.cs becomes /build/a/b.cs. It is returned only if condition accepts
                    // it.
                    var str = key + filename.FullPath.Substring(value.FullPath.Length);
                    var result = FileSystemPath.TryParse(str);
                    if (condition(result)) return result;
                }
            }

            return null;
        }

        public virtual FileSystemPath TranslateSymbolPath(FileSystemPath filename, Func<FileSystemPath, bool> condition)
        {
            if (condition(filename)) return filename;
            foreach (var pair in this.myRemappingLocationRoots)
            {
                var key = pair.Key;
                var value = pair.Value;
                // The mirror of TranslateRealPath: matches on the symbol root and swaps in the
                // real root. When several roots match, they are tried in dictionary order.
                if (filename.StartsWith(key))
                {
                    var str = value + filename.FullPath.Substring(key.FullPath.Length);
                    var result = FileSystemPath.TryParse(str);
                    if (condition(result)) return result;
                }
            }

            return null;
        }

        public void AddRemappingLocationRoot(FileSystemPath symbolPath, FileSystemPath realPath)
        {
            // Dictionary.Add throws if the same symbol root is registered twice.
            myRemappingLocationRoots.Add(symbolPath, realPath);
        }
    }
}
