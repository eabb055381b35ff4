/*
 * Keeps the source files and type names whose type loads the debuggee should report, and the
 * already loaded types that match them. Callers add files or names through UpdateTypeLoadFilters.
 * New entries grow the caches, the loaded-type set is rebuilt from the whole caches, and each
 * cache's type-load request is replaced by one listing every entry. All of this runs under one
 * lock, and nothing happens until a Session with a virtual machine is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Mono.Debugger.Soft;
using Mono.Debugging.Soft.TypeLoadHelp;
using Mono.Debugging.Soft.Utils;

namespace Mono.Debugging.Soft
{
  public class SoftDebuggerTypeLoadManager
  {
    private readonly ILogger myLogger = Logger.GetLogger<SoftDebuggerTypeLoadManager>();

    /// <summary>
    /// Every source path and type name added so far; the code here only adds entries and never
    /// removes them.
    /// </summary>
    private readonly HashSet<string> mySourceFileCache = new HashSet<string>();
    private readonly HashSet<string> myTypeNameCache = new HashSet<string>();
    private readonly object myLock = new object();

    /// <summary>
    /// The currently enabled requests; each is replaced, not edited, when its cache grows.
    /// </summary>
    private TypeLoadEventRequest mySourceFilesEventRequest;
    private TypeLoadEventRequest myTypeNamesEventRequest;

    /// <summary>
    /// Types matching the caches at the last update; it starts empty and is replaced whole rather
    /// than mutated.
    /// </summary>
    public JetHashSet<TypeMirror> AlreadyLoadedTypes { get; private set; } = JetHashSet<TypeMirror>.Empty;
    public SoftDebuggerSession Session { get; set; }
    public VirtualMachine VirtualMachine => Session?.VirtualMachine;

    public void UpdateTypeLoadFiltersForSourceFile([NotNull] params string[] sourceFiles)
    {
      UpdateTypeLoadFilters(TypeLoadFilter.CreateWithSourceFiles(sourceFiles));
    }

    public void UpdateTypeLoadFiltersForTypeName([NotNull] params string[] typeNames)
    {
      UpdateTypeLoadFilters(TypeLoadFilter.CreateWithTypeNames(typeNames));
    }

    public void UpdateTypeLoadFilters(TypeLoadFilter filter)
    {
      // Nothing is done without a virtual machine, with a protocol version below 2.9, or with a
      // filter empty on both lists; the caches stay untouched in those cases.
      if (VirtualMachine == null || !VirtualMachine.Version.AtLeast(2, 9) ||
          (filter.SourceFiles.IsEmpty() && filter.TypeNames.IsEmpty()))
      {
        return;
      }

      lock (myLock)
      {
        // The non-short-circuit & makes both caches take their new entries; with && a new source
        // file would skip the type-name update. The method returns here only when neither cache
        // gained anything.
        if (!UpdateCache(PreProcessSourceFiles(filter.SourceFiles), mySourceFileCache) &
            !UpdateCache(filter.TypeNames, myTypeNameCache))
        {
          return;
        }

        try
        {
          myLogger.Trace("Get already loaded types started");
          // Built from the full caches rather than only the new entries, so the set covers
          // everything requested so far; the mirror equality comparer merges duplicates found by
          // both lookups.
          var sourceFileTypes = mySourceFileCache.SelectMany(x =>
            TypeMirrorUtil.GetTypes(Session.AppDomainsManager, FileSystemPath.TryParse(x), allowGenericTypes: true));
          var typeNameTypes = myTypeNameCache.SelectMany(x =>
            TypeMirrorUtil.ForceGetTypesForName(Session.AppDomainsManager, x, true, true));
          AlreadyLoadedTypes = sourceFileTypes.Union(typeNameTypes).ToJetHashSet(MirrorEqualityComparer<TypeMirror>.Instance);
          myLogger.Trace("Get already loaded types ended");
        }
        catch (Exception e)
        {
          // A failed lookup keeps the previous AlreadyLoadedTypes and still lets the requests
          // below be enabled.
          myLogger.Error(e, "Failed to get types for sources and type names");
        }

        myLogger.Trace("Begin enabling type load events");
        // The two methods touch disjoint caches and fields, so they can run in parallel while this
        // lock is held.
        Parallel.Invoke(EnableSourceFilesLoadEvent, EnableTypeNameLoadEvent);
        myLogger.Trace("End enabling type load events");
      }
    }

    public TypeLoadFilterBuilder CreateFilterBuilder()
    {
      return new TypeLoadFilterBuilder();
    }

    /// <summary>
    /// Yields each path unchanged, and on Windows with a VM below 2.12 also a copy with a
    /// lowercased first letter, e.g. "C:\src\A.cs" adds "c:\src\A.cs".
    /// </summary>
    private IEnumerable<string> PreProcessSourceFiles(IEnumerable<string> sourceFiles)
    {
      foreach (var sourceFile in sourceFiles)
      {
        yield return sourceFile;
        // It is a bug in Mono (https://github.com/mono/mono/issues/4142), we should work around it until version 2.12
        // They want to use real file paths instead of user-friendly on Windows, so fix it
        if (PlatformUtil.IsRunningUnderWindows && !VirtualMachine.Version.AtLeast(2, 12) && !string.IsNullOrEmpty(sourceFile))
        {
          yield return char.ToLower(sourceFile[0]) + sourceFile.Substring(1);
        }
      }
    }

    /// <summary>
    /// Uses | rather than || so every candidate is added; the result is true if any non-empty
    /// candidate was new. Example: cache {"a"} with ["a", "b", ""] becomes {"a", "b"} and returns
    /// true.
    /// </summary>
    private static bool UpdateCache(IEnumerable<string> candidates, HashSet<string> cache)
    {
      return candidates.Aggregate(false, (current, candidate) => current | (candidate.IsNotEmpty() && cache.Add(candidate)));
    }

    private void EnableSourceFilesLoadEvent()
    {
      if (mySourceFileCache.IsEmpty())
      {
        return;
      }

      // The new request lists the entire cache and is enabled before the old one is disabled, so
      // earlier entries stay covered during the swap.
      var typeLoadEventRequest = VirtualMachine.CreateTypeLoadRequest();
      typeLoadEventRequest.SourceFileFilter = mySourceFileCache.ToArray();
      typeLoadEventRequest.Enable();
      mySourceFilesEventRequest?.Disable();
      mySourceFilesEventRequest = typeLoadEventRequest;
    }

    private void EnableTypeNameLoadEvent()
    {
      if (myTypeNameCache.IsEmpty())
      {
        return;
      }

      // The same swap as for source files, using the type-name filter.
      var typeLoadEventRequest = VirtualMachine.CreateTypeLoadRequest();
      typeLoadEventRequest.TypeNameFilter = myTypeNameCache.ToArray();
      typeLoadEventRequest.Enable();
      myTypeNamesEventRequest?.Disable();
      myTypeNamesEventRequest = typeLoadEventRequest;
    }
  }
}
