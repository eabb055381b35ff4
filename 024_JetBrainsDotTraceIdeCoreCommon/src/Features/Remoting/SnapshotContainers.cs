using JetBrains.Application.Components;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DotTrace.Ide.Core.Common.Helpers.Actions;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.DotTrace.Features.Remoting.Interfaces
{
  /// <summary>Builds the component container of an opened snapshot: its data and its views.</summary>
  public interface ISnapshotComponentContainerBuilder
  {
    /// <summary>The container, once the snapshot is read; null before. It lives as long as the lifetime.</summary>
    IDataProvider<IComponentContainer> BuildSnapshotComponentContainer(Lifetime lifetime, FileSystemPath path, string presentableName,
      SnapshotOpeningScenario scenario, IComponentContainer parentContainer);
  }

  /// <summary>Counts the snapshots opened, by how they were opened.</summary>
  public interface ISnapshotStatistics
  {
    void SnapshotOpened(string openReason);
  }
}
