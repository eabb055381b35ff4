// Stand-in for the IDE platform's application host (JetBrains.Application: IApplicationHost, HostFolderLifetime,
// ApplicationHostDetails): the folders the IDE keeps its data in. Plain: one root folder given to it.
using JetBrains.Util;

namespace JetBrains.Application
{
  public enum ApplicationHostDetails
  {
    PerHost,
    Resharper
  }
}
