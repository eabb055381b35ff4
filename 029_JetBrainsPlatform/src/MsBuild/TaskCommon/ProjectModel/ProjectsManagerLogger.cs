/*
 * Collects MSBuild errors and warnings raised during a build into two public lists, tagging each
 * with the target and task running at that moment. Initialize subscribes the handlers to the event
 * source and Shutdown removes the same ones, so Shutdown needs a prior Initialize. Start events
 * set the current target and task names, and finish events clear them to null. A message raised
 * outside any task therefore carries a null task.
 */
using System.Collections.Generic;
using JetBrains.Platform.MsBuildModel;
using Microsoft.Build.Framework;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel
{
  public class ProjectsManagerLogger : ILogger
  {
    public readonly List<RdLoadError> BuildErrors = new List<RdLoadError>();
    public readonly List<RdLoadError> BuildWarnings = new List<RdLoadError>();

    private IEventSource myEventSource;
    /// <summary>
    /// Only the latest started name is held. A nested start replaces the outer name, and its finish
    /// leaves null rather than restoring the outer one.
    /// </summary>
    private string myCurrentTarget;
    private string myCurrentTask;

    public void Initialize(IEventSource eventSource)
    {
      myEventSource = eventSource;

      myEventSource.TargetStarted += EventSourceOnTargetStarted;
      myEventSource.TargetFinished += EventSourceOnTargetFinished;
      myEventSource.TaskStarted += EventSourceOnTaskStarted;
      myEventSource.TaskFinished += EventSourceOnTaskFinished;
      myEventSource.ErrorRaised += EventSourceOnErrorRaised;
      myEventSource.WarningRaised += EventSourceOnWarningRaised;
    }

    public void Shutdown()
    {
      myEventSource.TargetStarted -= EventSourceOnTargetStarted;
      myEventSource.TargetFinished -= EventSourceOnTargetFinished;
      myEventSource.TaskStarted -= EventSourceOnTaskStarted;
      myEventSource.TaskFinished -= EventSourceOnTaskFinished;
      myEventSource.ErrorRaised -= EventSourceOnErrorRaised;
      myEventSource.WarningRaised -= EventSourceOnWarningRaised;
    }

    public LoggerVerbosity Verbosity { get; set; }
    public string Parameters { get; set; }

    private void EventSourceOnTaskFinished(object sender, TaskFinishedEventArgs args)
    {
      myCurrentTask = null;
    }

    private void EventSourceOnTaskStarted(object sender, TaskStartedEventArgs args)
    {
      myCurrentTask = args.TaskName;
    }

    private void EventSourceOnTargetFinished(object sender, TargetFinishedEventArgs args)
    {
      myCurrentTarget = null;
    }

    private void EventSourceOnTargetStarted(object sender, TargetStartedEventArgs args)
    {
      myCurrentTarget = args.TargetName;
    }

    private void EventSourceOnErrorRaised(object sender, BuildErrorEventArgs args)
    {
      // The message, file, line and column come from the event; warnings go through the same
      // mapping into BuildWarnings.
      var loadError = new RdLoadError(
          args.Message,
          myCurrentTask,
          myCurrentTarget,
          args.File,
          args.LineNumber,
          args.ColumnNumber);

      BuildErrors.Add(loadError);
    }
 
    private void EventSourceOnWarningRaised(object sender, BuildWarningEventArgs args)
    {
      var loadError = new RdLoadError(
          args.Message,
          myCurrentTask,
          myCurrentTarget,
          args.File,
          args.LineNumber,
          args.ColumnNumber);

      BuildWarnings.Add(loadError);
    }
  }
}
