using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace JetBrains.Platform.MsBuild.TaskCommon
{
  /// <summary>
  /// The MSBuild task that starts the worker: it connects back to the IDE on the given port and
  /// serves its sessions until they shut the protocol down.
  /// </summary>
  public class ControllerTask : Task
  {
    /// <summary>The worker's log file; none when empty.</summary>
    public string LoggerPath { get; set; }

    [Required]
    public string Port { get; set; }

    public override bool Execute()
    {
      new MsBuildSessionController().Start(LoggerPath, Port);
      return true;
    }
  }
}
