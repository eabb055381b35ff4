/*
 * Tests that build a small folder tree on disk and check how paths recorded in symbol files are
 * matched to local user paths. The heuristic resolver either learns a mapping from one file or
 * scans a folder, the manager asks its resolvers for a path, the translator swaps roots in both
 * directions, and the existence cache keeps its first answer. Each test makes its own fresh tree,
 * so no test sees another's files.
 */
using System;
using System.IO;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.PathResolution;
using JetBrains.Collections.Viewable;
using JetBrains.Util;
using Mono.Debugging.Client;
using Xunit;

namespace Mono.Debugging.Tests
{
  /// <summary>User paths matched to symbol paths: heuristic resolver, translator, existence cache.</summary>
  public class PathResolutionTests
  {
    /// <summary>
    /// Writes App/Program.cs, App/Util.cs and Other/Program.cs under a new temp folder and returns
    /// that folder. The two Program.cs files share a name, so a lookup must use more than the file
    /// name to pick one. The files are never deleted.
    /// </summary>
    private static string MakeTree()
    {
      // The GUID in "N" form gives every call its own folder, so reruns and parallel tests never
      // collide.
      var root = Path.Combine(Path.GetTempPath(), "h018-tests", Guid.NewGuid().ToString("N"));
      foreach (var file in new[] {"App/Program.cs", "App/Util.cs", "Other/Program.cs"})
      {
        var path = Path.Combine(root, file);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "// " + file);
      }
      return root;
    }

    [Fact]
    public void MappingLearnedFromOneFileResolvesItsNeighbours()
    {
      var user = MakeTree();
      var resolver = new HeuristicPathResolver(Logger.GetLogger("paths"));
      var changes = 0;
      resolver.Changed.Advise(Lifetime.Eternal, () => changes++);

      // One pair is enough: the assertions below expect the shared prefix /build/agent/src to be
      // replaced by the user root for other files under it too.
      resolver.AddSymbolToUserPathMapping("/build/agent/src/App/Program.cs", Path.Combine(user, "App/Program.cs"));

      // Adding the mapping raises Changed exactly once.
      Assert.Equal(1, changes);
      Assert.Equal(Path.Combine(user, "App/Util.cs"), resolver.TryResolve(new SymbolUrl("/build/agent/src/App/Util.cs")));
      // A symbol path outside the learned prefix gets no user path.
      Assert.Null(resolver.TryResolve(new SymbolUrl("/elsewhere/Lib/Util.cs")));

      // The session's path resolution asks its resolvers for a symbol url's user path.
      var manager = new PathResolutionManager(new ISymbolToUserPathResolver[] {resolver});
      // The null-conditional is needed because TryResolve may return null.
      Assert.Equal(Path.Combine(user, "App/Util.cs"), manager.TryResolve(new SymbolUrl("/build/agent/src/App/Util.cs"))?.Path);
    }

    [Fact]
    public void NearestFileOfAScannedFolderMatchesBySharedTail()
    {
      var user = MakeTree();
      var resolver = new HeuristicPathResolver(Logger.GetLogger("paths"));
      resolver.AddDirectory(FileSystemPath.Parse(user));

      // Both candidates are named Program.cs, so the folder above the file (App or Other) has to
      // decide the match.
      Assert.Equal(Path.Combine(user, "App/Program.cs"), resolver.GetNearestPath("/ci/checkout/App/Program.cs"));
      Assert.Equal(Path.Combine(user, "Other/Program.cs"), resolver.GetNearestPath("/ci/checkout/Other/Program.cs"));
      // A name found nowhere in the scanned folder gives null, and so does whitespace-only input.
      Assert.Null(resolver.GetNearestPath("/ci/checkout/App/Missing.cs"));
      Assert.Null(resolver.GetNearestPath("  "));
    }

    [Fact]
    public void TranslatorRemapsRootsBothWays()
    {
      var user = MakeTree();
      var translator = new FilePathTranslator();
      translator.AddRemappingLocationRoot(FileSystemPath.Parse("/build/src"), FileSystemPath.Parse(user));

      var real = translator.TranslateSymbolPath(FileSystemPath.Parse("/build/src/App/Util.cs"), p => p.ExistsFile);
      Assert.Equal(Path.Combine(user, "App/Util.cs"), real.FullPath);
      // The reverse direction maps the real path back under the symbol root, and the predicate
      // accepts the candidate because it starts with /build/.
      var symbol = translator.TranslateRealPath(real, p => p.FullPath.StartsWith("/build/"));
      Assert.Equal("/build/src/App/Util.cs", symbol.FullPath);
      Assert.Null(translator.TranslateSymbolPath(FileSystemPath.Parse("/build/src/App/None.cs"), p => p.ExistsFile));
    }

    [Fact]
    public void ExistenceIsCachedForTheSession()
    {
      var user = MakeTree();
      var cache = new FileExistenceCache(Logger.GetLogger("paths"));
      var later = Path.Combine(user, "App/Later.cs");

      Assert.True(cache.ExistsFile(Path.Combine(user, "App/Program.cs")));
      Assert.True(cache.ExistsDirectory(Path.Combine(user, "App")));
      // A file not created yet counts as missing, and so does a relative path.
      Assert.True(cache.Missing(later));
      Assert.True(cache.Missing("relative/Program.cs"));

      // The file now exists, but the same cache still reports it missing because it keeps its
      // first answer for the session. Only a new cache sees the file.
      File.WriteAllText(later, "");
      Assert.True(cache.Missing(later));
      Assert.True(new FileExistenceCache(Logger.GetLogger("paths")).ExistsFile(later));
    }
  }
}
