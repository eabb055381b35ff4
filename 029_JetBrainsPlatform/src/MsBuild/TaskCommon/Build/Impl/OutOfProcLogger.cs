/*
 * A node logger that stores MSBuild events in a caller-supplied BuildEventStorage instead of
 * printing them. Build and project start and finish events are wrapped whole in
 * BuildEventArgsInfoWithMsBuildEvent. Every raised event also passes through BuildEventArgsFilter
 * with the importance given to the constructor, which can yield several info objects. Events
 * without a BuildEventContext are logged and dropped on both paths. No event is collected until
 * Initialize attaches the handlers.
 */
using System;
using Microsoft.Build.Framework;
using JetBrains.Util;
using JetBrains.Platform.MsBuild.TaskCommon.Build.BuildEvents;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build.Impl
{
  public class OutOfProcLogger : INodeLogger
  {
    private readonly JetBrains.Util.ILogger myLogger;
    /// <summary>
    /// This value is passed unchanged to BuildEventArgsFilter for each event, and null is passed
    /// through as is.
    /// </summary>
    private readonly Nullable<MessageImportance> myMessageImportance;
    private readonly BuildEventStorage myBuildEventStorage;

    public OutOfProcLogger(JetBrains.Util.ILogger logger, Nullable<MessageImportance> messageImportance, BuildEventStorage buildEventStorage)
    {
      myLogger = logger;
      myMessageImportance = messageImportance;
      myBuildEventStorage = buildEventStorage;
      myLogger.Verbose("ctor");
    }

    public void Initialize(IEventSource eventSource)
    {
      // The node count (1 here) is not used by the two-argument overload.
      Initialize(eventSource, 1);
    }

    public void Initialize(IEventSource eventSource, int nodeCount)
    {
      eventSource.BuildStarted += (o, e) => ForwardApplicableEventWithArgs(e);
      eventSource.BuildFinished += (o, e) => ForwardApplicableEventWithArgs(e);
      eventSource.ProjectStarted += (o, e) => ForwardApplicableEventWithArgs(e);
      eventSource.ProjectFinished += (o, e) => ForwardApplicableEventWithArgs(e);
      eventSource.AnyEventRaised += (o, e) => ForwardEvent(e, myMessageImportance);
      myLogger.Verbose("init finished");
    }

    public void Shutdown()
    {
    }

    public LoggerVerbosity Verbosity { get; set; }
    public string Parameters { get; set; }

    public int NodeId { get; set; }

    private void ForwardEvent(BuildEventArgs buildEvent, Nullable<MessageImportance> applicableImportance)
    {
      if (buildEvent.BuildEventContext == null)
      {
        myLogger.Verbose(NodeId + " skip event with empty build event context: " + buildEvent.Message);
        return;
      }

      var filteredArgs = BuildEventArgsFilter.TryGetFilteredArgsInfo(buildEvent, applicableImportance);
      // One event can expand into several info objects, and each is stored separately in the order
      // the filter returns them.
      foreach (var eventArgs in filteredArgs)
      {
        myLogger.Verbose("{0} filtered args: {1}", NodeId, eventArgs);
        ForwardApplicableEvent(eventArgs);
      }
    }

    private void ForwardApplicableEventWithArgs(BuildEventArgs buildEvent)
    {
      // This check must come before wrapping, because the wrapper's ProjectInstanceId dereferences
      // BuildEventContext.
      if (buildEvent.BuildEventContext == null)
      {
        myLogger.Verbose(NodeId + " skip event with empty build event context: " + buildEvent.Message);
        return;
      }

      var eventInfoWithMsBuildArgs = new BuildEventArgsInfoWithMsBuildEvent(buildEvent);
      myLogger.Verbose("{0} Message: {1}", NodeId, eventInfoWithMsBuildArgs);
      ForwardApplicableEvent(eventInfoWithMsBuildArgs);
    }

    private void ForwardApplicableEvent(IBuildEventArgsInfo argsInfo)
    {
      // Both paths end here, so the storage receives every accepted event from this logger.
      myBuildEventStorage.AddEvent(argsInfo);
    }
  }
}
