/*
 * Holds one project build request: its id, its project file, its evaluated instance, a wait
 * handle, and the list of collected build event infos.
 */
using System.Collections.Generic;
using System.Threading;
using JetBrains.Annotations;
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
      // The handle starts unsignaled. As an AutoResetEvent, each Set releases one waiter and then
      // resets. Args is a plain List with no locking of its own.
      WaitHandle = new AutoResetEvent(false);
      Args = new List<IBuildEventArgsInfo>();
    }

    public RdProjectId RequestId { get; private set; }
    public MsBuildPath ProjectFile { get; private set; }
    public ProjectInstance ProjectInstance { get; private set; }
    public AutoResetEvent WaitHandle { get; private set; }
    public List<IBuildEventArgsInfo> Args { get; private set; }
  }
}
