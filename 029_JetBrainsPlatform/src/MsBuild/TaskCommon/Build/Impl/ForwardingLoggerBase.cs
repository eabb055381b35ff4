/*
 * Forwarding loggers for MSBuild nodes that pass events on through BuildEventRedirector. Build and
 * project start and finish events are forwarded unconditionally. Every event also reaches
 * AnyEventRaised, where BuildEventArgsFilter decides using the subclass's Importance. The
 * subclasses differ only in that threshold: null, High, Normal or Low.
 */
using System;
using Microsoft.Build.Framework;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build.Impl
{
  public abstract class ForwardingLoggerBase : IForwardingLogger
  {
    public void Initialize(IEventSource eventSource)
    {
      // The single-argument overload attaches the same handlers with a node count of 0, and that
      // count is not used.
      Initialize(eventSource, 0);
    }

    public void Shutdown()
    {
    }

    public LoggerVerbosity Verbosity { get; set; }
    public string Parameters { get; set; }

    public void Initialize(IEventSource eventSource, int nodeCount)
    {
      eventSource.BuildStarted += (o, e) => ForwardEvent(e);
      eventSource.BuildFinished += (o, e) => ForwardEvent(e);
      eventSource.ProjectStarted += (o, e) => ForwardEvent(e);
      eventSource.ProjectFinished += (o, e) => ForwardEvent(e);
      eventSource.AnyEventRaised += (o, e) => ForwardEventIfApplicable(e);
    }

    public IEventRedirector BuildEventRedirector { get; set; }
    public int NodeId { get; set; }

    private void ForwardEvent(BuildEventArgs buildEvent)
    {
      // BuildEventRedirector must be assigned before any event fires, otherwise this call throws.
      BuildEventRedirector.ForwardEvent(buildEvent);
    }

    private void ForwardEventIfApplicable(BuildEventArgs buildEvent)
    {
      // The outcome depends on the Importance override, which is the only member the subclasses
      // change.
      if (BuildEventArgsFilter.CheckArgsPossiblyApplicable(buildEvent, Importance))
        ForwardEvent(buildEvent);
    }

    /// <summary>
    /// The subclass without messages returns null, and the other three return a fixed
    /// MessageImportance.
    /// </summary>
    protected abstract Nullable<MessageImportance> Importance { get; }
  }

  public class ForwardingLoggeWithoutMessages : ForwardingLoggerBase
  {
    protected override Nullable<MessageImportance> Importance
    {
      get { return null; }
    }
  }
  
  public class ForwardingLoggerWithHighImportance : ForwardingLoggerBase
  {
    protected override Nullable<MessageImportance> Importance
    {
      get { return MessageImportance.High; }
    }
  }
  
  public class ForwardingLoggerWithNormalImportance : ForwardingLoggerBase
  {
    protected override Nullable<MessageImportance> Importance
    {
      get { return MessageImportance.Normal; }
    }
  }
  
  public class ForwardingLoggerWithLowImportance : ForwardingLoggerBase
  {
    protected override Nullable<MessageImportance> Importance
    {
      get { return MessageImportance.Low; }
    }
  }
}
