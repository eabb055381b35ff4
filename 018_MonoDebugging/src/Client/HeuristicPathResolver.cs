/*
 * Resolves document paths recorded in debug symbols to files on the user's machine, using two
 * stores. One store indexes known document URLs by short name, filled from symbol URLs or by
 * scanning each directory once, and GetNearestPath picks among its candidates. The other holds
 * symbol-to-user prefix pairs added by AddSymbolToUserPathMapping, which TryResolve applies to a
 * URL's nearest mapped ancestor. Adding a mapping fires Changed. A single reader-writer lock
 * guards both stores and the set of processed directories.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.PathResolution;
using Debugger.Common.Utils;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.Core;
using JetBrains.Util;
using JetBrains.Util.Concurrency;
using JetBrains.Util.Logging;
using Mono.Debugging.Autofac;

namespace Mono.Debugging.Client
{
  [DebuggerSessionComponent(typeof(DebuggerType))]
  public class HeuristicPathResolver : ISymbolToUserPathResolver
  {
    /// <summary>
    /// Directories already claimed for preprocessing, so AddDirectory never scans one twice.
    /// </summary>
    private readonly HashSet<FileSystemPath> myProcessedDirectories = new HashSet<FileSystemPath>();
    /// <summary>
    /// Guards all three collections: reads share the lock and every mutation takes it exclusively.
    /// </summary>
    private readonly ReaderWriterLockSlim myLock = new ReaderWriterLockSlim();
    private readonly ILogger myLogger;
    /// <summary>
    /// Maps a short name to the set of full URLs sharing it, so several files with the same name
    /// can coexist.
    /// </summary>
    private readonly OneToSetMap<ShortName, string> myDocumentInfoCache;
    /// <summary>
    /// Keyed by the symbol-side prefix; a later mapping for the same prefix replaces the earlier
    /// one.
    /// </summary>
    private readonly Dictionary<FileSystemPath, FileSystemPath> mySymbolToUserPathMapping;

    public ISignal<Unit> Changed { get; } = new Signal<Unit>();

    [Injected]
    protected internal IDebuggerSession Session { get; set; }

    public HeuristicPathResolver(ILogger logger)
    {
      myLogger = logger;
      myDocumentInfoCache =
        new OneToSetMap<ShortName, string>();
      mySymbolToUserPathMapping =
        new Dictionary<FileSystemPath, FileSystemPath>();
    }

    public string GetNearestPath([CanBeNull] string path)
    {
      // Null or blank input returns null before the lock is taken.
      if (StringUtil.IsNullOrWhitespace(path)) return null;
      using (myLock.UsingReadLock())
      {
        var urls = myDocumentInfoCache.GetValuesSafe(ShortName.Create(path));
        // Returns null when no known document shares the short name; otherwise the extension picks
        // among the candidates.
        return urls.IsEmpty() ? null : path.GetNearestPath(urls);
      }
    }

    /// <summary>
    /// Sample: If 'symbolPath' is "D:\SomeFolder1\App" and 'userPath' is "C:\a\b\c\SomeFolder2\App", it finds common path part "App" and adds mapping
    /// ("D:\SomeFolder1", "C:\a\b\c\SomeFolder2\"). It helps to translate url passed by debugger to proper path on the computer.
    /// </summary>
    public void AddSymbolToUserPathMapping(string symbolPath, string userPath)
    {
      var (symbolMappingPath, userMappingPath) = symbolPath.GetPrefixMapping(userPath);
      myLogger.Trace($"Path prefix mapping: '{symbolPath}' -> '{symbolMappingPath}', '{userPath}' -> '{userMappingPath}'");
      using (myLock.UsingWriteLock())
      {
        mySymbolToUserPathMapping[symbolMappingPath] = userMappingPath;
      }
      // Fired after the write lock is released, so handlers can call back into this resolver
      // without meeting the held lock.
      Changed.Fire();
    }

    public void AddDocumentInfos(IEnumerable<ISymbolUrl> urls)
    {
      // The sequence is materialized before the write lock is taken, so it is not enumerated while
      // the lock is held.
      if (urls.IsNullOrEmpty()) return;
      var urlsList = urls.ToList();
      using (myLock.UsingWriteLock())
        AddDocumentInfosNoLock(urlsList);
    }

    /// <summary>
    /// Overload for plain URL strings that computes each short name from the URL. The caller must
    /// hold the write lock.
    /// </summary>
    private void AddDocumentInfosNoLock(List<string> urls)
    {
      foreach (var url in urls)
      {
        myDocumentInfoCache.Add(ShortName.Create(url), url);
      }
    }

    /// <summary>
    /// Uses the short name each symbol URL already carries. The caller must hold the write lock.
    /// </summary>
    private void AddDocumentInfosNoLock(List<ISymbolUrl> urls)
    {
      foreach (var url in urls)
      {
        myDocumentInfoCache.Add(url.ShortName, url.OriginUrl);
      }
    }

    public void AddDirectory([NotNull] FileSystemPath directory)
    {
      // A cheap shared check first lets already processed directories return without waiting for
      // exclusive access.
      using (myLock.UsingReadLock())
      {
        if (myProcessedDirectories.Contains(directory))
          return;
      }

      using (myLock.UsingWriteLock())
      {
        // Checked again under the write lock, because another thread may have added the directory
        // between the two locks; Add returning false means it did.
        if (!myProcessedDirectories.Add(directory))
          return;
      }

      myLogger.Info($"Preprocess directory: {directory}");
      using (myLogger.Verbose().StopwatchCookie($"Preprocess directory: {directory}"))
      {
        // The directory is marked before it is scanned, so a failed scan is logged and never
        // retried. A concurrent caller may also return before the documents are stored.
        try
        {
          // Blocks on the async scan. The search runs outside the lock, which is taken only to
          // store the results.
          var allSymbolUrls = directory.GetAllDocumentNamesForDirectoryAsync().Result.ToList();
          using (myLock.UsingWriteLock())
            AddDocumentInfosNoLock(allSymbolUrls);
          myLogger.Verbose($"Readed urls count: {allSymbolUrls.Count} for directory: {directory}");
          return;
        }
        catch (System.Exception ex)
        {
          myLogger.Warn(ex, "Failed to GetAllSymbolUrlsForDirectory");
        }
      }
    }

    public int Priority => -100;

    /// <summary>
    /// Walks from the url's path up through its parents and, for the first one that has a mapping added by
    /// <see cref="AddSymbolToUserPathMapping"/>, returns the translated path; otherwise returns null.
    /// </summary>
    public string TryResolve(ISymbolUrl url)
    {
      var path = FileSystemPath.TryParse(url.OriginUrl);
      using (myLock.UsingReadLock())
      {
        // The deepest path is tried first, so a mapping for a longer prefix wins over one for its
        // parent.
        for (var current = path; !current.IsNullOrEmpty(); current = current.Parent)
        {
          var mappedUserPath = mySymbolToUserPathMapping.TryGetValue(current);
          if (mappedUserPath != null)
          {
            // The part below the matched prefix is appended to the user path: 'D:\S\App\x.cs' with
            // mapping 'D:\S' to 'C:\U' gives 'C:\U\App\x.cs'.
            return (mappedUserPath/path.RemovePrefix(current).FullPath).FullPath;
          }
        }
      }

      return null;
    }
  }
}
