/*
 * Bundles one build request's id, project path and loaded instance with an unsignalled auto-reset
 * handle and an empty list of event infos. BuildSessionHost registers it with the event storage,
 * waits on the handle after the submission finishes, then hands Args and ProjectFile to the build
 * data processor.
 */
using System.Collections.Generic;
using System.Threading;
using JetBrains.Platform.MsBuild.TaskCommon.Build.BuildEvents;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Platform.MsBuildModel;
using Microsoft.Build.Execution;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build
{
  public class ProjectWithEvents
  {
    public ProjectWithEvents(RdProjectId requestId, MsBuildPath projectFilePath, ProjectInstance projectInstance)
    {
      RequestId = requestId;
      ProjectFile = projectFilePath;
      ProjectInstance = projectInstance;
      // Starts unsignalled; a successful WaitOne consumes the signal and resets the handle.
      WaitHandle = new AutoResetEvent(false);
      Args = new List<IBuildEventArgsInfo>();
    }

    public RdProjectId RequestId { get; private set;}
    public MsBuildPath ProjectFile { get; private set; }
    public ProjectInstance ProjectInstance { get; private set; }
    public AutoResetEvent WaitHandle { get; private set; }
    public List<IBuildEventArgsInfo> Args { get; private set; }
  }
}
