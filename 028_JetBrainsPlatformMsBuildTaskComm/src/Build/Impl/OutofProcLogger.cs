/*
 * Node logger that stores events in a shared BuildEventStorage instead of redirecting them. Build
 * and project start and finish events are stored whole, wrapped in
 * BuildEventArgsInfoWithMsBuildEvent. Every raised event also goes through BuildEventArgsFilter
 * with the importance given at construction, and each resulting info is stored. On both paths, an
 * event without a build event context is logged and dropped.
 */
using JetBrains.Platform.MsBuild.TaskCommon.Build.BuildEvents;
using JetBrains.Util;
using Microsoft.Build.Framework;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build.Impl
{
  public class OutOfProcLogger : INodeLogger
  {
    private readonly JetBrains.Util.ILogger myLogger;
    private readonly MessageImportance? myMessageImportance;
    private readonly BuildEventStorage myBuildEventStorage;

    public OutOfProcLogger(JetBrains.Util.ILogger logger, MessageImportance? messageImportance, BuildEventStorage buildEventStorage)
    {
      myLogger = logger;
      myMessageImportance = messageImportance;
      myBuildEventStorage = buildEventStorage;
      myLogger.Verbose("ctor");
    }

    #region ILogger

    public void Initialize(IEventSource eventSource)
    {
      // Registers with a node count of one, which none of the handlers uses.
      Initialize(eventSource, 1);
    }

    public void Shutdown()
    {
    }

    public LoggerVerbosity Verbosity { get; set; }

    public string Parameters { get; set; }

    #endregion



    #region INodeLogger

    public void Initialize(IEventSource eventSource, int nodeCount)
    {
      eventSource.BuildStarted += (o, e) => ForwardApplicableEventWithArgs(e);
      eventSource.BuildFinished += (o, e) => ForwardApplicableEventWithArgs(e);

      eventSource.ProjectStarted += (o, e) => ForwardApplicableEventWithArgs(e);
      eventSource.ProjectFinished += (o, e) => ForwardApplicableEventWithArgs(e);

      eventSource.AnyEventRaised += (o, e) => ForwardEvent(e, myMessageImportance);
      
      myLogger.Verbose("init finished");
    }

    public int NodeId { get; set; }

    #endregion



    private void ForwardEvent(BuildEventArgs buildEvent, MessageImportance? applicableImportance)
    {
      // A null context ends processing here, so such events never reach the storage; only their
      // message is logged.
      if (buildEvent.BuildEventContext == null)
      {
        myLogger.Verbose(NodeId + " skip event with empty build event context: " + buildEvent.Message);
        return;
      }
      // The filter may return several infos for one event, and each is stored as a separate entry
      // in the order returned.
      var argsInfos = BuildEventArgsFilter.TryGetFilteredArgsInfo(buildEvent, applicableImportance);
      foreach (IBuildEventArgsInfo buildEventArgsInfo in argsInfos)
      {
        myLogger.Verbose("{0} filtered args: {1}", NodeId, buildEventArgsInfo);
        ForwardApplicableEvent(buildEventArgsInfo);
      }
    }

    private void ForwardApplicableEventWithArgs(BuildEventArgs buildEvent)
    {
      if (buildEvent.BuildEventContext == null)
      {
        myLogger.Verbose(NodeId + " skip event with empty build event context: " + buildEvent.Message);
        return;
      }
      var argsInfo = new BuildEventArgsInfoWithMsBuildEvent(buildEvent);
      myLogger.Verbose("{0} Message: {1}", NodeId, argsInfo);
      ForwardApplicableEvent(argsInfo);
    }

    private void ForwardApplicableEvent(IBuildEventArgsInfo argsInfo)
    {
      // Both paths end here, and the storage instance is the one supplied by whoever created this
      // logger.
      myBuildEventStorage.AddEvent(argsInfo);
    }
  }
}
