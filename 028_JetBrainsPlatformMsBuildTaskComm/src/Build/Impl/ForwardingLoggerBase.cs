/*
 * Base forwarding logger that runs on an MSBuild node and passes events to the central logger
 * through BuildEventRedirector. Build and project start and finish events are always forwarded.
 * Every other event first goes through BuildEventArgsFilter, using the Importance each subclass
 * supplies.
 */
using JetBrains.Annotations;
using Microsoft.Build.Framework;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build.Impl
{
  public abstract class ForwardingLoggerBase : IForwardingLogger
  {
    #region ILogger

    public void Initialize(IEventSource eventSource)
    {
      // The single-argument form registers the same handlers with a node count of zero.
      Initialize(eventSource, 0);
    }

    public void Shutdown()
    {
    }

    public LoggerVerbosity Verbosity { get; set; }

    /// <summary>
    /// Gets or sets a semi-colon separated list of logger parameters.
    /// </summary>
    public string Parameters { get; set; }

    #endregion



    #region INodeLogger

    public void Initialize(IEventSource eventSource, int nodeCount)
    {
      eventSource.BuildStarted += (o, e) => ForwardEvent(e);
      eventSource.BuildFinished += (o, e) => ForwardEvent(e);

      eventSource.ProjectStarted += (o, e) => ForwardEvent(e);
      eventSource.ProjectFinished += (o, e) => ForwardEvent(e);

      eventSource.AnyEventRaised += (o, e) => ForwardEventIfApplicable(e);
    }

    /// <summary>
    /// Event redirector - used to forward events to the node logger in the main node.
    /// </summary>
    public IEventRedirector BuildEventRedirector { get; set; }

    public int NodeId { get; set; }

    #endregion



    private void ForwardEvent(BuildEventArgs buildEvent)
    {
      // BuildEventRedirector must be assigned before the first event arrives, because it is
      // dereferenced here.
      BuildEventRedirector.ForwardEvent(buildEvent);
    }

    private void ForwardEventIfApplicable(BuildEventArgs buildEvent)
    {
      if (BuildEventArgsFilter.CheckArgsPossiblyApplicable(buildEvent, Importance))
        ForwardEvent(buildEvent);
    }

    protected abstract MessageImportance? Importance { get; }
  }
}
