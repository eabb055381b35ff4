/*
 * Extension helpers linking user debug paths, symbol URLs and the path symbol managers reached
 * through an IPathResolutionManager. Most members delegate directly to the resolution manager.
 * ResolveUserPathOrConvertUrl falls back to creating a user path from the URL's origin when
 * resolution returns null. The GetNearestPath overloads parse their inputs and funnel into
 * GetNearest, which scores each candidate by the length of the path suffix it shares with the
 * target. GetPrefixMapping strips the common trailing segments from a symbol path and a user path,
 * leaving the prefixes that differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.ManagedSymbols.PdbSymbols;
using Debugger.Common.PathResolution;
using JetBrains.Annotations;
using JetBrains.Util;

namespace Debugger.Common.Utils
{
  public static class DebugPathsUtils
  {
    /// <summary>
    /// Returns true at the first user path that matches the URL, and false for an empty sequence.
    /// </summary>
    public static bool ContainsMatched([NotNull] this IEnumerable<IUserDebugPath> paths, [NotNull] IManagedSymbolUrl url)
    {
      foreach (var userPath in paths)
      {
        if (userPath.Match(url))
          return true;
      }
      return false;
    }

    public static bool ContainsMatched([NotNull] this IEnumerable<ISymbolUrl> urls, [NotNull] IUserDebugPath path)
    {
      foreach (var url in urls)
      {
        if (path.Match(url))
          return true;
      }
      return false;
    }

    [Pure]
    [ContractAnnotation("null => true")]
    public static bool IsNullOrEmpty([CanBeNull] this ISymbolUrl url) => url == null || url.OriginUrl.IsNullOrEmpty();

    [CanBeNull]
    public static IManagedSymbolUrl TryResolveSymbolUrl([NotNull] this IUserDebugPath userPath) => userPath.PathResolutionManager.TryResolve(userPath);

    [NotNull]
    public static IUserDebugPath ResolveUserPathOrConvertUrl([NotNull] this ISymbolUrl url, [NotNull] IPathResolutionManager pathResolutionManager) =>
      pathResolutionManager.TryResolve(url) ?? pathResolutionManager.CreateUserPathFrom(url.OriginUrl);

    [NotNull]
    public static IUserDebugPath ResolveUserPathOrConvertUrl([NotNull] this IManagedSymbolUrl url) => url.ResolveUserPathOrConvertUrl(url.PathResolutionManager);

    public static bool Exists([NotNull] this IManagedSymbolUrl url) => url.GetPathSymbolManager().Exists();

    public static bool Exists([NotNull] this IUserDebugPath path) => path.GetPathSymbolManager().Exists();

    [CanBeNull]
    public static IManagedSymbolDocument TryGetRandomDocument(this IVirtualPathSymbolManager manager) => manager.GetDocuments().FirstOrDefault();

    [NotNull]
    public static IVirtualPathSymbolManager GetPathSymbolManager([NotNull] this IManagedSymbolUrl url) => url.PathResolutionManager.GetPathSymbolManager(url);

    [NotNull]
    public static IVirtualPathSymbolManager GetPathSymbolManager([NotNull] this ISymbolUrl url, [NotNull] IPathResolutionManager pathResolutionManager) => pathResolutionManager.GetPathSymbolManager(url);

    [NotNull]
    public static IVirtualPathSymbolManager GetPathSymbolManager([NotNull] this IUserDebugPath userPath) => userPath.PathResolutionManager.GetPathSymbolManager(userPath);

    [CanBeNull, Pure]
    public static string GetNearestPath([NotNull] this string path, [NotNull, ItemNotNull] IEnumerable<string> candidates) =>
      GetNearestPath(path, candidates.Select(x => FileSystemPath.TryParse(x)))?.FullPath;
    
    [CanBeNull, Pure]
    public static FileSystemPath GetNearestPath(
      [NotNull] string path,
      [NotNull, ItemNotNull] IEnumerable<FileSystemPath> candidates) =>
        GetNearestPath(FileSystemPath.TryParse(path), candidates);
    
    [CanBeNull, Pure]
    public static FileSystemPath GetNearestPath(
      [NotNull] FileSystemPath path,
      [NotNull, ItemNotNull] IEnumerable<FileSystemPath> candidates) =>
      GetNearest(path, candidates, JetFunc<FileSystemPath>.Identity);

    [CanBeNull, Pure]
    public static T GetNearest<T>(
      [NotNull] FileSystemPath path,
      [NotNull, ItemNotNull] IEnumerable<T> candidates, [NotNull] Func<T, FileSystemPath> getPath)
    {
      // Counts matching characters from the end, treating '/' and '\\' as equal; returns -1 if
      // either string is null or whitespace. Example: "C:\src\a\b.cs" against "/home/x/a/b.cs"
      // matches "a/b.cs" plus one separator and gives 7.
      int calcValue(string first, string second)
      {
        if (first.IsNullOrWhitespace() || second.IsNullOrWhitespace())
          return -1;

        var firstIndex = first.Length - 1;
        var secondIndex = second.Length - 1;
        var count = 0;
        
        while (firstIndex >= 0 && secondIndex >= 0)
        {
          var c1 = first[firstIndex--];
          var c2 = second[secondIndex--];
          if (c1 != c2 && (c1 != '/' || c2 != '\\') && (c1 != '\\' || c2 != '/'))
            break;
          count++;
        }

        return count;
      }

      var maxValue = int.MinValue;
      T result = default(T);
      foreach (var candidate in candidates)
      {
        var parsed = getPath(candidate);
        var value = calcValue(parsed.FullPath, path.FullPath);
        // Starting from int.MinValue, the first candidate always wins at first. Later candidates
        // replace it only with a strictly higher score, so ties keep the earlier one, and no
        // candidates yields default(T).
        if (result == null || value > maxValue)
        {
          maxValue = value;
          result = candidate;
        }
      }
      return result;
    }

    /// <summary>
    /// Throws ArgumentException if either path fails to parse or is empty.
    /// </summary>
    public static (FileSystemPath symbolPath, FileSystemPath userPath) GetPrefixMapping(this string symbolPath, string userPath)
    {
      var parsedSymbolPath = FileSystemPath.TryParse(symbolPath);
      var parsedUserPath = FileSystemPath.TryParse(userPath);

      if (parsedSymbolPath.IsNullOrEmpty() || parsedUserPath.IsNullOrEmpty())
        throw new ArgumentException($"Invalid symbol or user path, symbolPath: '{symbolPath}', userPath: '{userPath}'");

      // Segment names are compared case-insensitively. Example: "C:\build\src\proj\a.cs" and
      // "D:\work\proj\a.cs" drop "a.cs" and "proj", then stop at "src" versus "work", giving
      // (C:\build\src, D:\work).
      while (parsedSymbolPath.Name.Equals(parsedUserPath.Name, StringComparison.OrdinalIgnoreCase))
      {
        var parentSymbolPath = parsedSymbolPath.Parent;
        var parentUserPath = parsedUserPath.Parent;

        // The loop stops before a parent becomes empty, so identical paths down to their roots
        // still return non-empty paths.
        if (parentSymbolPath.IsNullOrEmpty() || parentUserPath.IsNullOrEmpty()) 
          break;
        
        parsedSymbolPath = parentSymbolPath;
        parsedUserPath = parentUserPath;
      }

      return (parsedSymbolPath, parsedUserPath);
    }
  }
}
