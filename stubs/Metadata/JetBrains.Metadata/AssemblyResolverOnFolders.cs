// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.Impl.AssemblyResolverOnFolders): finds an
// assembly file by its simple name in a list of folders.
using System.Collections.Generic;
using System.Linq;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using JetBrains.Util;

namespace JetBrains.Metadata.Reader.Impl
{
  public class AssemblyResolverOnFolders : IAssemblyResolver
  {
    private readonly List<FileSystemPath> myFolders;

    public AssemblyResolverOnFolders(params FileSystemPath[] folders)
    {
      myFolders = folders.ToList();
    }

    public void AddPath(FileSystemPath folder) => myFolders.Add(folder);

    public bool IsUnderResolvePaths(FileSystemPath path) => myFolders.Any(folder => folder.IsPrefixOf(path));

    /// <summary>The first Name.dll or Name.exe in the folders, in the order they were given.</summary>
    public IMetadataAccess ResolveAssembly(AssemblyNameInfo name, out FileSystemPath assemblyLocation, IModuleReferenceResolveContext moduleReferenceResolveContext)
    {
      assemblyLocation = myFolders
        .SelectMany(folder => new[] { folder.Combine(name.Name + ".dll"), folder.Combine(name.Name + ".exe") })
        .FirstOrDefault(path => path.ExistsFile);
      return null;
    }
  }
}
