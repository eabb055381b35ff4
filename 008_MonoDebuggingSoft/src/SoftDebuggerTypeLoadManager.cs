/*
 * Keeps a cache of source files and one type-load event request on the VM whose source-file filter
 * covers every cached file. Each update adds files under a lock. Only when at least one file is
 * new does it rescan the already-loaded types for the whole cache and swap in a new request.
 * Session must be set first; with no VM or an agent older than 2.9, updates do nothing.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Mono.Debugger.Soft;
using Debugger.Common.Utils;
using Mono.Debugging.Soft.TypeLoadHelp;
using Mono.Debugging.Soft.Utils;

namespace Mono.Debugging.Soft
{
  public class SoftDebuggerTypeLoadManager
  {
    private readonly ILogger myLogger = Logger.GetLogger<SoftDebuggerTypeLoadManager>();

    private readonly HashSet<string> mySourceFileCache = new HashSet<string>();

    private TypeLoadEventRequest mySourceFilesEventRequest = null;

    private readonly object myLock = new object();

    /// <summary>
    /// Types that were already loaded when their files were added, found by scanning instead of by
    /// events; starts empty.
    /// </summary>
    public JetHashSet<TypeMirror> AlreadyLoadedTypes { get; private set; } = JetHashSet<TypeMirror>.Empty;

    public SoftDebuggerSession Session { get; set; }
    public VirtualMachine VirtualMachine
    {
      get { return Session?.VirtualMachine; }
    }

    public void UpdateTypeLoadFiltersForSourceFile([NotNull] params string[] sourceFiles)
    {
      UpdateTypeLoadFilters(TypeLoadFilter.Create(sourceFiles));
    }

    public void UpdateTypeLoadFilters(TypeLoadFilter filter)
    {
      if (VirtualMachine==null)
        return;
      if (!VirtualMachine.Version.AtLeast(2, 9))
        return;

      if (filter.SourceFiles.IsEmpty())
        return;

      lock (myLock)
      {
        if (!UpdateCache(PreProcessSourceFiles(filter.SourceFiles), mySourceFileCache))
          return;
        try
        {
          myLogger.Trace("Get already loaded types started");
          var types = mySourceFileCache
            .SelectMany(
              x => TypeMirrorUtil.GetTypes(Session.AppDomainsManager, global::Debugger.Common.PathResolution.ShortName.Create(x)));

          // Replaces the set, since the scan covers the whole cache; the query is lazy, so if it
          // throws here the previous set stays.
          AlreadyLoadedTypes = types.ToJetHashSet(MirrorEqualityComparer<TypeMirror>.Instance);

          myLogger.Trace("Get already loaded types ended");
        }
        catch (System.Exception e)
        {
          myLogger.Error(e, "Failed to get types for sources and type names");
        }

        myLogger.Trace("Begin enabling type load events");
        // Runs even when the scan failed, so the event request still matches the cache.
        EnableSourceFilesLoadEvent();
        myLogger.Trace("End enabling type load events");
      }
    }

    public TypeLoadFilterBuilder CreateFilterBuilder()
    {
      return new TypeLoadFilterBuilder();
    }

    private IEnumerable<string> PreProcessSourceFiles(IEnumerable<string> sourceFiles)
    {
      foreach (var sourceFile in sourceFiles)
      {
        // On Windows with an agent older than 2.12, each file is followed by a clone with its
        // first character lowered, e.g. "C:\a.cs" also yields "c:\a.cs".
        yield return sourceFile;
        // add first low case letter formatted clone due to debugger agent issue
        if (PlatformUtil.IsRunningUnderWindows && !VirtualMachine.Version.AtLeast(2, 12))
          yield return char.ToLower(sourceFile[0]) + sourceFile.Substring(1);
      }
    }

    /// <summary>
    /// Adds every non-empty candidate and reports whether any was new; the non-short-circuit |
    /// keeps adding after the first hit. E.g. cache {a} with [a, b, ""] gives false, true, false,
    /// so the result is true and the cache is {a, b}.
    /// </summary>
    private static bool UpdateCache(IEnumerable<string> candidates, HashSet<string> cache)
    {
      return candidates.Aggregate(
        false,
        (current, candidate) => current | (candidate.IsNotEmpty() && cache.Add(candidate)));
    }

    private void EnableSourceFilesLoadEvent()
    {
      if (mySourceFileCache.IsEmpty())
        return;

      var sourceFilter = mySourceFileCache.ToArray();

      var filteredTypeLoadRequest = VirtualMachine.CreateTypeLoadRequest();
      filteredTypeLoadRequest.SourceFileFilter = sourceFilter;
      filteredTypeLoadRequest.Enable();

      // The new request is enabled before the old one is disabled, so the files are never left
      // without a filter.
      mySourceFilesEventRequest?.Disable();
      mySourceFilesEventRequest = filteredTypeLoadRequest;
    }
  }
}
