/*
 * Remembers document paths and, for a queried path, picks the stored path that matches it best.
 * Stored paths are grouped by file name, compared ignoring case, and each group is a set under
 * exact path equality. GetNearestPath takes the group for the query's file name and returns the
 * member sharing the longest common ending with the query. A reader-writer lock lets lookups run
 * together while additions are exclusive.
 */
using System;
using System.Collections.Generic;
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
    private readonly OneToSetMap<FileSystemPath, FileSystemPath> myDocumentInfoCache;

    private readonly ReaderWriterLockSlim myLock = new ReaderWriterLockSlim();

    public HeuristicPathResolver()
    {
      // Keys use the short-name comparer and values the full-path comparer, so paths ending in
      // 'Foo.cs' and 'foo.cs' share one group.
      myDocumentInfoCache = new OneToSetMap<FileSystemPath, FileSystemPath>(FileSystemPathShortNameComparer.Instance, FileSystemPathFullNameComparer.Instance);
    }

    public FileSystemPath GetNearestPath(FileSystemPath path)
    {
      if (path.IsEmpty) return null;


      using (myLock.UsingReadLock())
      {
        var sources = myDocumentInfoCache.GetValuesSafe(path);
        if (sources.IsEmpty()) return null;

        var pairs = sources
          .Select(x => (goodPathCount: CalcValue(x, path), path: x))
          .ToArray();
        // The negated comparison sorts by descending score. For example, query '/src/b/Foo.cs'
        // scores 9 against 'C:\a\b\Foo.cs' and 7 against 'C:\x\Foo.cs', so the first is returned.
        pairs.Sort((firstPair, secondPair) => -firstPair.goodPathCount.CompareTo(secondPair.goodPathCount));
        return pairs
          .First()
          .path;
      }
    }

    public void AddDocumentInfo(FileSystemPath path)
    {
      if (path.IsEmpty) return;


      using (myLock.UsingWriteLock())
        myDocumentInfoCache.Add(path, path);
    }

    /// <summary>
    /// Counts characters matching from the end of both paths until the first mismatch, treating '/'
    /// and '\' as equal, and returns -1 if either path is empty.
    /// </summary>
    private static int CalcValue(FileSystemPath first, FileSystemPath second)
    {
      if (first.IsEmpty || second.IsEmpty) return -1;

      var firstFullName = first.FullPath;
      var secondFullName = second.FullPath;
      var index0 = firstFullName.Length - 1;
      var index1 = secondFullName.Length - 1;
      var num = 0;
      while ((index0 >= 0) && (index1 >= 0))
      {
        var ch0 = firstFullName[index0--];
        var ch1 = secondFullName[index1--];
        if ((ch0 != ch1) && ((ch0 != '/') || (ch1 != '\\')) && ((ch0 != '\\') || (ch1 != '/'))) break;

        ++num;
      }

      return num;
    }
  }

  public class FileSystemPathShortNameComparer : IEqualityComparer<FileSystemPath>
  {
    public static readonly FileSystemPathShortNameComparer Instance = new FileSystemPathShortNameComparer();

    public int Compare(FileSystemPath x, FileSystemPath y) => StringComparer.OrdinalIgnoreCase.Compare(x.Name, y.Name);

    public bool Equals(FileSystemPath x, FileSystemPath y) => Compare(x, y) == 0;

    /// <summary>
    /// The hash ignores case like Equals, so names differing only in case fall into the same
    /// hash bucket.
    /// </summary>
    public int GetHashCode(FileSystemPath obj) => StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Name);
  }

  public class FileSystemPathFullNameComparer : IEqualityComparer<FileSystemPath>
  {
    public static readonly FileSystemPathFullNameComparer Instance = new FileSystemPathFullNameComparer();

    public bool Equals(FileSystemPath x, FileSystemPath y) => x == y;

    public int GetHashCode(FileSystemPath obj) => obj.GetHashCode();
  }
}
