// Stand-in for the IDE platform's settings (JetBrains.Application.Settings.IContextBoundSettingsStoreLive): a view of
// the settings bound to a context for a lifetime: the mount points it reads and the store it comes from.
using System.Collections.Generic;

namespace JetBrains.Application.Settings
{
  public interface IContextBoundSettingsStoreLive : IContextBoundSettingsStore
  {
    IEnumerable<ISettingsStorageMountPoint> InvolvedMountPoints { get; }

    ISettingsStore SettingsStore { get; }
  }
}
