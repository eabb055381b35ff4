/*
 * Registers a data-rule provider for each snapshot. All of its behavior comes from
 * RiderBeControlsDataRuleProvider, since the class adds no members of its own.
 */
using JetBrains.DotTrace.DataStructures.Snapshot;
using JetBrains.DotTrace.Ide.Rider.ShellComponents;
using JetBrains.ReSharper.Host.Features.Actions;

namespace JetBrains.DotTrace.Ide.Rider.SnapshotComponents.Local.Features
{
  [SnapshotComponent]
  public class SnapshotDataRulesProvider : RiderBeControlsDataRuleProvider, IRiderDataRuleProviderPerSnapshot, IRiderDataRuleProvider
  {
  }
}
