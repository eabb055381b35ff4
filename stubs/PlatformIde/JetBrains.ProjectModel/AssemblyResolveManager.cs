// Stand-in for the IDE platform's assembly-reference resolution (JetBrains.ProjectModel.Assemblies
// .AssemblyToAssemblyResolvers.AssemblyToAssemblyReferencesResolveManager): the resolver the metadata reader uses for
// an assembly file's references. Plain: it looks in the file's folder and the folders given to it.
using System.Linq;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Reader.Impl;
using JetBrains.Util;

namespace JetBrains.ProjectModel.Assemblies.AssemblyToAssemblyResolvers
{
  [SolutionComponent]
  public class AssemblyToAssemblyReferencesResolveManager
  {
    private readonly FileSystemPath[] myFolders;

    public AssemblyToAssemblyReferencesResolveManager(params FileSystemPath[] folders)
    {
      myFolders = folders;
    }

    public IAssemblyResolver CreateMetadataAssemblyResolver(FileSystemPath assemblyPath) =>
      new AssemblyResolverOnFolders(new[] {assemblyPath.Directory}.Concat(myFolders).ToArray());
  }
}
