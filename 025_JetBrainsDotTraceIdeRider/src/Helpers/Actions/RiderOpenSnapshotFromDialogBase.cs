/*
 * Base for actions that let the user pick snapshot files in an open-files dialog and hand each
 * chosen path to the snapshot activator, tagged with a scenario that a subclass supplies. The
 * update check enables the action only when both the activator and the dialog service resolve from
 * the data context. Execution then resolves them with the non-Try getters and uses them without
 * null checks.
 */
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls.FileSystem;
using JetBrains.DotTrace.DataStructures;
using JetBrains.DotTrace.DataStructures.Other;
using JetBrains.DotTrace.Ide.Core.Common.Helpers.Actions;
using JetBrains.DotTrace.Ide.Core.Common.Interfaces;
using JetBrains.DotTrace.Ide.Core.Common.Services;
using JetBrains.DotTrace.Ide.Core.Common.Services.Notifications;
using JetBrains.DotTrace.Ide.Core.Common.Utils;
using JetBrains.DotTrace.Ide.Core.Utils.ExecuteModel;
using JetBrains.DotTrace.Ide.Core.Utils.ExecuteModel.Appliers;
using JetBrains.DotTrace.Ide.Rider.Utils;
using JetBrains.DotTrace.Features.ShellComponents.Local;
using JetBrains.Util;

namespace JetBrains.DotTrace.Ide.Rider.Helpers.Actions
{
  public abstract class RiderOpenSnapshotFromDialogBase : InterceptableDotTraceAction
  {
    /// <summary>
    /// Subclasses choose the scenario passed with every snapshot this action activates.
    /// </summary>
    protected abstract SnapshotOpeningScenario Scenario { get; }

    protected override bool PerformUpdate(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return context.TryGetDotTraceComponent<ISnapshotActivator>() != null
             && context.TryGetDotTraceComponent<PersistentPathDialogs>() != null;
    }

    protected override void PerformExecute(IDataContext context, DelegateExecute nextExecute)
    {
      var snapshotsActivator = context.GetDotTraceComponent<ISnapshotActivator>();
      var dialogs = context.GetDotTraceComponent<PersistentPathDialogs>();
      // The filter offers the .dtp, .dtt and .tmp extensions together under a single "Snapshot
      // files" entry.
      var snapshotPaths = dialogs.OpenFilesDialog("Open Snapshot", ChooseFileType.Add(new[] {".dtp", ".dtt", ".tmp"}, "Snapshot files"));
      if (snapshotPaths.IsNullOrEmpty())
        return;

      // When TooManyToOpen returns true for the selection count, none of the selected files are
      // opened.
      if (MultipleSnapshotsActions.TooManyToOpen(snapshotPaths.Count))
        return;
      foreach (var snapshotPath in snapshotPaths)
      {
        // Empty paths in the selection are skipped, so the remaining paths still open.
        if (snapshotPath.IsEmpty)
          continue;
        snapshotsActivator.Activate(snapshotPath, Scenario);
      }
    }
  }
}
