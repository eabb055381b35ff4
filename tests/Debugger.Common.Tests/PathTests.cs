/*
 * Tests the path extension methods that line up a symbol path with a user path by their shared
 * trailing components.
 */
using Debugger.Common.Utils;
using JetBrains.Util;
using Xunit;

namespace Debugger.Common.Tests
{
  /// <summary>User paths matched to symbol paths: common suffix mapping and nearest candidate.</summary>
  public class PathTests
  {
    [Fact]
    public void PrefixMappingDropsTheSharedTail()
    {
      // The shared tail App/Program.cs is dropped, leaving the two differing roots.
      var (symbolRoot, userRoot) = "/build/agent/src/App/Program.cs".GetPrefixMapping("/home/me/work/App/Program.cs");
      Assert.Equal("/build/agent/src", symbolRoot.FullPath);
      Assert.Equal("/home/me/work", userRoot.FullPath);
    }

    [Fact]
    public void NearestPathSharesTheLongestTail()
    {
      // The second candidate shares four trailing components with the symbol path, while the
      // others share only the file name.
      var nearest = "/ci/repo/Core/Util/Strings.cs".GetNearestPath(new[] { "/home/me/Other/Strings.cs", "/home/me/repo/Core/Util/Strings.cs", "/x/Strings.cs" });
      Assert.Equal("/home/me/repo/Core/Util/Strings.cs", nearest);
    }

    [Fact]
    public void PrefixMappingRejectsEmptyPaths()
    {
      Assert.Throws<System.ArgumentException>(() => "".GetPrefixMapping("/a/b.cs"));
    }
  }
}
