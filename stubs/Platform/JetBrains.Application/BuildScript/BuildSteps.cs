// Stand-in for the IDE platform's build script (JetBrains.Application.BuildScript.*): what a build step is
// handed by the build pipeline. Plain: data objects that keep what is read of them.
using System.Collections.Generic;
using JetBrains.Util;

namespace JetBrains.Application.BuildScript.Compile
{
  public sealed class BuildChainFlavor
  {
  }
}

namespace JetBrains.Application.BuildScript.Compile.CodeSigning
{
  public interface IAuthenticodeSigningService
  {
  }
}

namespace JetBrains.Application.BuildScript.Helpers
{
  public sealed class BuildStaThreadHelper
  {
  }
}

namespace JetBrains.Application.BuildScript.PreCompile.ManagedProjectsStuffing.DevKit
{
  /// <summary>The company and product names and the version that a file's version resource carries. Plain: the
  /// launcher stuffing that would write them is not rebuilt, so nothing reads them.</summary>
  public sealed class ProductNameAndVersionArtifact
  {
    public ProductNameAndVersionArtifact(string companyName, string companyFullName, string productName, string version)
    {
    }
  }
}

namespace JetBrains.Application.BuildScript.Solution
{
  /// <summary>A subplatform: a folder of the sources, by its relative path.</summary>
  public sealed class SubplatformName
  {
    public SubplatformName(RelativePath path)
    {
      Path = path;
    }

    public RelativePath Path { get; }

    public override bool Equals(object obj) => obj is SubplatformName other && string.Equals(Path.FullPath, other.Path.FullPath, System.StringComparison.OrdinalIgnoreCase);
    public override int GetHashCode() => Path.FullPath.ToLowerInvariant().GetHashCode();
    public override string ToString() => Path.FullPath;
  }

  /// <summary>The subplatforms that this build has sources of.</summary>
  public sealed class AllAssembliesOnSources
  {
    private readonly HashSet<SubplatformName> mySubplatforms;

    public AllAssembliesOnSources(IEnumerable<SubplatformName> subplatforms)
    {
      mySubplatforms = new HashSet<SubplatformName>(subplatforms);
    }

    public bool Has(SubplatformName name) => mySubplatforms.Contains(name);
  }

  public enum PackageFileRole
  {
    BINARY
  }

  /// <summary>A file that a subplatform's package installs, and its role. Plain: the packaging that would read
  /// them is not rebuilt.</summary>
  public sealed class SubplatformFileForPackagingFast
  {
    public SubplatformFileForPackagingFast(SubplatformName subplatform, FileSystemPath file, PackageFileRole role)
    {
    }
  }
}
