/*
 * Maps source paths recorded in PDBs to files on disk or in the solution, and caches every answer
 * by the exact input string. Paths that parse as absolute are returned as parsed. Relative ones
 * are looked up as project files through the stack-trace path resolver, and Empty is returned when
 * that fails. Resolve asserts the main thread, and the cache dictionary has no other locking.
 */
using System.Collections.Generic;
using JetBrains.Application.Threading;
using JetBrains.IDE.StackTrace;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.StackTraces;
using JetBrains.Util;

namespace DORSANEX.Plugin.Implementation
{
  [ThreadUnsafe]
  public class PdbFileNameToSolutionFile
  {
    private readonly IShellLocks myShellLocks;
    private readonly StackTracePathResolverCache myPathResolverCache;
    private readonly Dictionary<string, FileSystemPath> myFilePathResolveCache = new Dictionary<string, FileSystemPath>();

    public PdbFileNameToSolutionFile(IShellLocks shellLocks, StackTracePathResolverCache pathResolverCache)
    {
      myShellLocks = shellLocks;
      myPathResolverCache = pathResolverCache;
    }

    /// <summary>
    /// Empty results are cached as well, so a path that failed to resolve is never tried again
    /// while this object lives.
    /// </summary>
    public FileSystemPath Resolve(string pdbPath)
    {
      myShellLocks.AssertMainThread();

      if (myFilePathResolveCache.TryGetValue(pdbPath, out var cachedValue))
        return cachedValue;

      var result = ResolveImpl(pdbPath);
      myFilePathResolveCache.Add(pdbPath, result);
      return result;
    }

    private FileSystemPath ResolveImpl(string path)
    {
      // If the stack trace references a full path, then just use it
      var location = FileSystemPath.TryParse(path);
      // A string that does not parse gives an empty path, and that empty path is returned.
      if (location.IsEmpty)
        return location;
      if (location.IsAbsolute)
        return location;

      // Otherwise, take a guess and try to resolve it as a relative path
      if (JetBrains.ReSharper.Feature.Services.StackTraces.StackTrace.StackTracePathResolver.TryResolveProjectFile(myPathResolverCache, path, location.Name) is IProjectFile projectFile)
        return projectFile.Location;

      return FileSystemPath.Empty;
    }
  }
}
