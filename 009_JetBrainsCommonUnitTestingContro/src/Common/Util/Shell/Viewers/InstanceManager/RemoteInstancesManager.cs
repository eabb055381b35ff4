using System.Collections.Generic;
using JetBrains.Util;

namespace JetBrains.Common.Util.Shell.Viewers.InstanceManager
{
  /// <summary>
  /// The snapshots opened in viewers of other processes. The IDE opens its snapshots itself: a snapshot is opened
  /// elsewhere only when registered here.
  /// </summary>
  public class RemoteInstancesManager
  {
    private readonly HashSet<FileSystemPath> myOpenedElsewhere = new HashSet<FileSystemPath>();

    public void Register(FileSystemPath snapshot)
    {
      lock (myOpenedElsewhere) myOpenedElsewhere.Add(snapshot);
    }

    public bool IsOpenedElsewhere(FileSystemPath snapshot)
    {
      lock (myOpenedElsewhere) return myOpenedElsewhere.Contains(snapshot);
    }
  }
}
