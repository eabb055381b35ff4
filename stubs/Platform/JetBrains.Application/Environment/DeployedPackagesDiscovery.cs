// Stand-in for the IDE platform's package deployment (JetBrains.Application.Environment.DeployedPackagesDiscovery):
// a deployed folder and its package catalogue files, here the *.JetMetadata files at the folder's top.
using System.Collections.Generic;
using System.Linq;
using JetBrains.Util;

namespace JetBrains.Application.Environment
{
  public static class DeployedPackagesDiscovery
  {
    /// <summary>The folder as one deployed folder; none where it does not exist.</summary>
    public static DeployedPackagesIdentity CreateFromFolder(FileSystemPath folder)
    {
      var folders = new List<DeployedFolderIdentity>();
      if (folder.ExistsDirectory)
        folders.Add(new DeployedFolderIdentity(folder, folder.GetChildFiles("*" + JetMetadataFileIdentity.Extension)
          .OrderBy(file => file.Name)
          .Select(file => new JetMetadataFileIdentity(file.Name))
          .ToList()));
      return new DeployedPackagesIdentity(folders);
    }
  }

  public sealed class DeployedPackagesIdentity
  {
    public DeployedPackagesIdentity(IList<DeployedFolderIdentity> folders)
    {
      Folders = folders;
    }

    public IList<DeployedFolderIdentity> Folders { get; }
  }

  public sealed class DeployedFolderIdentity
  {
    public DeployedFolderIdentity(FileSystemPath location, IList<JetMetadataFileIdentity> preExpandedJetMetadataFiles)
    {
      Location = location;
      PreExpandedJetMetadataFiles = preExpandedJetMetadataFiles;
    }

    public FileSystemPath Location { get; }

    public IList<JetMetadataFileIdentity> PreExpandedJetMetadataFiles { get; }
  }

  public sealed class JetMetadataFileIdentity
  {
    public const string Extension = ".JetMetadata";

    public JetMetadataFileIdentity(string path)
    {
      Path = path;
    }

    /// <summary>The catalogue file's path relative to the deployed folder.</summary>
    public string Path { get; }
  }
}
