/*
 * Declares SnapshotTitle, a partial snapshot-converter component implementing ISnapshotTabName,
 * which keeps the lifetime it was constructed with. A zone marker ties this namespace to the
 * local-side zone.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.DotTrace.DataStructures.Snapshot;
using JetBrains.DotTrace.Ide.Core.Common.Backend.Snapshot;
using JetBrains.DotTrace.Ide.Core.Common.Model.SnapshotsGallery;
using JetBrains.DotTrace.Ide.Core.Common.Model.UnifiedTrace.Backend.UI.Presenters;
using JetBrains.Lifetimes;

namespace JetBrains.DotTrace.Ide.Rider.ConverterComponents.Local
{
  [SnapshotConvertorComponent]
  public partial class SnapshotTitle : ISnapshotTabName
  {
    private readonly Lifetime myLifetime;

    public SnapshotTitle(Lifetime lifetime)
    {
      myLifetime = lifetime;
    }
  }

  /// <summary>
  /// Declares, through IRequire, that components here need ILocalSideZone.
  /// </summary>
  [ZoneMarker]
  public class ZoneMarker : IRequire<JetBrains.Common.Util.Shell.Remoting.Zones.ILocalSideZone>
  {
  }
}
