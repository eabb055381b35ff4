// Stand-in for the IDE platform's application host (JetBrains.Application: IApplicationHost, HostFolderLifetime,
// ApplicationHostDetails): the folders the IDE keeps its data in. Plain: one root folder given to it.
using JetBrains.Util;

namespace JetBrains.Application
{
  public class ApplicationHost : IApplicationHost
  {
    private readonly FileSystemPath myRoot;

    public ApplicationHost(FileSystemPath root)
    {
      myRoot = root;
    }

    public FileSystemPath GetHostFolder() => myRoot;

    public FileSystemPath GetHostFolder(HostFolderLifetime lifetime, ApplicationHostDetails details) =>
      lifetime == HostFolderLifetime.TempFolder ? myRoot / "Temp" : myRoot;
  }
}
