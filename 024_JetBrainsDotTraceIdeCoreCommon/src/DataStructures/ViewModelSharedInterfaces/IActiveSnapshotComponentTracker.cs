using JetBrains.Application.Components;
using JetBrains.Common.Util.DataPipes;

namespace JetBrains.DotTrace.DataStructures.ViewModelSharedInterfaces
{
  /// <summary>
  /// The component container of the snapshot that is active in the IDE; null while none is.
  /// </summary>
  public interface IActiveSnapshotComponentTracker
  {
    IDataProvider<IComponentContainer> Provider { get; }
  }
}
