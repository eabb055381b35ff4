// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.Impl.DotNetFrameworkGacAssemblyResolver):
// finds assemblies in the global assembly cache of the running runtime (the .NET Framework's or Mono's).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using JetBrains.Util;

namespace JetBrains.Metadata.Reader.Impl
{
  public enum GacResolvePreferences
  {
    /// <summary>Only the cache folders of the running process's platform.</summary>
    FilterPlatform,
  }

  public class DotNetFrameworkGacAssemblyResolver : IAssemblyResolver
  {
    private readonly FileSystemPath[] myGacFolders;

    private DotNetFrameworkGacAssemblyResolver(FileSystemPath[] gacFolders)
    {
      myGacFolders = gacFolders;
    }

    public static DotNetFrameworkGacAssemblyResolver CreateOnCurrentRuntimeGac(GacResolvePreferences preferences)
    {
      // Mono keeps its cache next to its profile folders: <prefix>/lib/mono/4.5/mscorlib.dll -> <prefix>/lib/mono/gac.
      if (Type.GetType("Mono.Runtime") != null)
        return new DotNetFrameworkGacAssemblyResolver(new[] { FileSystemPath.Parse(typeof(object).Assembly.Location).Directory.Directory.Combine("gac") });
      var root = FileSystemPath.Parse(Environment.GetFolderPath(Environment.SpecialFolder.Windows)).Combine("Microsoft.NET").Combine("assembly");
      var platformFolder = Environment.Is64BitProcess ? "GAC_64" : "GAC_32";
      return new DotNetFrameworkGacAssemblyResolver(new[] { root.Combine("GAC_MSIL"), root.Combine(platformFolder) });
    }

    /// <summary>The cache holds Name/[v4.0_]Version_Culture_Token/Name.dll; the wanted version and token must
    /// match where the name gives them, else the highest version is taken.</summary>
    public IMetadataAccess ResolveAssembly(AssemblyNameInfo name, out FileSystemPath assemblyLocation, IModuleReferenceResolveContext moduleReferenceResolveContext)
    {
      var token = BitConverter.ToString(name.PublicKeyToken ?? new byte[0]).Replace("-", "");
      assemblyLocation = myGacFolders
        .SelectMany(folder => folder.Combine(name.Name).GetChildDirectories())
        .Select(folder => new { Folder = folder, Parts = folder.Name.Replace("v4.0_", "").Split('_') })
        .Where(entry => entry.Parts.Length == 3 && Version.TryParse(entry.Parts[0], out _))
        .Where(entry => name.Version == null || Version.Parse(entry.Parts[0]) == name.Version)
        .Where(entry => token.Length == 0 || string.Equals(entry.Parts[2], token, StringComparison.OrdinalIgnoreCase))
        .OrderByDescending(entry => Version.Parse(entry.Parts[0]))
        .Select(entry => entry.Folder.Combine(name.Name + ".dll"))
        .FirstOrDefault(path => path.ExistsFile);
      return null;
    }
  }
}
