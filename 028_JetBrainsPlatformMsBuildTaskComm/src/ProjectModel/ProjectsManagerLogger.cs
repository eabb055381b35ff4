/*
 * Collects the errors and warnings an MSBuild run raises, tagging each with the target and task
 * running at that moment. Initialize subscribes six handlers to the event source. The start and
 * finish handlers keep the current target and task names up to date, and the error and warning
 * handlers read those names when they record an entry. Shutdown removes the same handlers from the
 * event source that Initialize stored.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Build.Framework;
using JetBrains.Platform.MsBuildModel;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel
{
  public class ProjectsManagerLogger : ILogger
  {
    /// <summary>
    /// Stores the event source so Shutdown can unsubscribe from it later. Shutdown therefore has to
    /// run after Initialize.
    /// </summary>
    public void Initialize (IEventSource eventSource)
    {
      myEventSource = eventSource;

      myEventSource.TargetStarted +=  EventSourceOnTargetStarted;
      myEventSource.TargetFinished += EventSourceOnTargetFinished;

      myEventSource.TaskStarted +=  EventSourceOnTaskStarted;
      myEventSource.TaskFinished += EventSourceOnTaskFinished;

      myEventSource.ErrorRaised +=   EventSourceOnErrorRaised;
      myEventSource.WarningRaised += EventSourceOnWarningRaised;
    }

    public void Shutdown ()
    {
      myEventSource.TargetStarted -=  EventSourceOnTargetStarted;
      myEventSource.TargetFinished -= EventSourceOnTargetFinished;

      myEventSource.TaskStarted -=  EventSourceOnTaskStarted;
      myEventSource.TaskFinished -= EventSourceOnTaskFinished;

      myEventSource.ErrorRaised -=   EventSourceOnErrorRaised;
      myEventSource.WarningRaised -= EventSourceOnWarningRaised;
    }

    /// <summary>
    /// These lists fill up as the build raises events and are never cleared here, so a reused
    /// instance keeps entries from earlier builds.
    /// </summary>
    public readonly List<RdLoadError> BuildErrors   = new List<RdLoadError>();
    public readonly List<RdLoadError> BuildWarnings = new List<RdLoadError>();

    public LoggerVerbosity Verbosity { get; set; }
    public string Parameters { get; set; }

    private void EventSourceOnTaskFinished (object sender, TaskFinishedEventArgs args)
    {
      // The name is cleared when a task finishes, so an error raised outside any task records a
      // null task.
      myCurrentTask = null;
    }

    private void EventSourceOnTaskStarted (object sender, TaskStartedEventArgs args)
    {
      myCurrentTask = args.TaskName;
    }

    private void EventSourceOnTargetFinished (object sender, TargetFinishedEventArgs args)
    {
      myCurrentTarget = null;
    }

    private void EventSourceOnTargetStarted (object sender, TargetStartedEventArgs args)
    {
      myCurrentTarget = args.TargetName;
    }

    private void EventSourceOnErrorRaised (object sender, BuildErrorEventArgs args)
    {
      // The task and target are the last started ones that have not finished yet. If no target or
      // task is running, either value can be null.
      var error = new RdLoadError(args.Message, myCurrentTask, myCurrentTarget, args.File, args.LineNumber, args.ColumnNumber);
      BuildErrors.Add(error);
    }

    private void EventSourceOnWarningRaised (object sender, BuildWarningEventArgs args)
    {
      var error = new RdLoadError(args.Message, myCurrentTask, myCurrentTarget, args.File, args.LineNumber, args.ColumnNumber);
      BuildWarnings.Add(error);
    }

    private IEventSource myEventSource;
    private string myCurrentTarget;
    private string myCurrentTask;
  }
}
