/*
 * Collects usage events and sends them to an analytics monitor from a background routine instead
 * of the calling thread. Each public tracking call checks the SendActivityLogs setting, wraps the
 * event in a small request object and puts it in a bounded queue under a lock.
 * BackgroundRoutineAction later drains that queue, running one request against the monitor at a
 * time with a pause between them. Countable values and lifetime durations are first reduced to an
 * interval by a quantizer and turned into text by a presenter, so only the bucket label is
 * reported. The component's lifetime owns the routine and empties the queue when it ends.
 */
namespace JetBrains.dotCover.Interactive.Core.ActivityTracking.Model.Impl
{
  using Application.Components;
  using Application;
  using Common.ActivityTracking;
  using Common.Util;
  using DataFlow;
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Threading;
  using JetBrains.Annotations;
  using JetBrains.Lifetimes;
  using JetBrains.dotCover.Interactive.Core.ActivityTracking.Model.Interface;
  using JetBrains.dotCover.Interactive.Core.Settings.Model.Interface;
  using UsageStatistics;

  [ShellComponent]
  internal class ActivityTrackingManager : IActivityTracker, IHideImplementation<FakeActivityTracker>
  {
    #region Private fields

    /// <summary>
    /// Live view of FeedbackSettings.SendActivityLogs, read at every tracking call; events raised
    /// while it is false are discarded rather than kept for later.
    /// </summary>
    private readonly IProperty<bool> myTrackingEnabled;
    private readonly IActivityTrackingMonitor myActivityTrackingMonitor;

    /// <summary>
    /// Upper bound on pending requests: once 100 are waiting, further requests are dropped until
    /// the routine dequeues some.
    /// </summary>
    private const int MaxQueuedTrackingRequestsCount = 100;
    /// <summary>
    /// Pause in milliseconds after each executed request, so a full queue of 100 takes at least 150
    /// seconds to drain.
    /// </summary>
    private const int TrackingRequestsExecutionInterval = 1500;

    private readonly BackgroundRoutine myBackgroundRoutine;

    /// <summary>
    /// Makes the environment request get queued only on the first switch to enabled in this
    /// instance's life, not on every later toggle.
    /// </summary>
    private bool myFirstRun = true;

    #endregion

    #region Contructors

    public ActivityTrackingManager(
      [NotNull] Lifetime lifetime,
      [NotNull] IActivityTrackingMonitorFactory activityTrackingMonitorFactory,
      [NotNull] IGlobalSettingsProvider globalSettingsProvider)
    {
      if (lifetime == null)
        throw new ArgumentNullException(nameof(lifetime));
      if (activityTrackingMonitorFactory == null)
        throw new ArgumentNullException(nameof(activityTrackingMonitorFactory));

      myActivityTrackingMonitor = activityTrackingMonitorFactory.CreateGoogleMonitor("<GOOGLE_ANALYTICS_TRACKING_ID>");
      myBackgroundRoutine = new BackgroundRoutine("ActivityTrackingManagerRoutine", BackgroundRoutineAction);

      // When the lifetime ends, the routine is disposed and any requests still pending are
      // discarded instead of sent.
      lifetime.AddDispose(myBackgroundRoutine);
      lifetime.AddAction(() =>
      {
        lock (myTrackingRequestsQueueAccess)
        {
          myTrackingRequestsQueue.Clear();
        }
      });

      myTrackingEnabled = globalSettingsProvider.GetValueProperty(lifetime, (FeedbackSettings key) => key.SendActivityLogs);

      // Copies each new setting value to the monitor: false turns it off and returns early, and
      // true turns it on before any first-run environment request is queued.
      myTrackingEnabled.Change.Advise_HasNew(lifetime, args =>
      {
        if (!args.New)
        {
          myActivityTrackingMonitor.TurnOff();
          return;
        }

        myActivityTrackingMonitor.TurnOn();

        // First environment tracking request is sent right after the user decides
        // to turn on the tracking during the first launch
        if (myFirstRun)
        {
          myFirstRun = false;
          TryEnqueueTrackingRequest(new EnvironmentTrackingRequest());
        }
      });
    }

    #endregion

    #region IActivityTracker implementation

    public void TrackAction(string actionName, string details)
    {
      if (myTrackingEnabled.Value)
      {
        TryEnqueueTrackingRequest(new ActionTrackingRequest(actionName, details));
      }
    }

    public void TrackStringParameterValue(string parameterName, string value)
    {
      if (myTrackingEnabled.Value)
      {
        TryEnqueueTrackingRequest(new ParameterValueTrackingRequest(parameterName, value));
      }
    }

    public void TrackCountableParameterValue(
      string parameterName,
      ulong value,
      IReadOnlyCollectionParameterValuesQuantizer quantizer,
      IReadOnlyCollectionParameterValuesPresenter presenter)
    {
      if (!myTrackingEnabled.Value)
        return;

      // The exact value is never queued: for example, 1234 ms with
      // ExponentialWithInitialStepHundred becomes the interval 1000..2000, which
      // MillisecondsToSeconds renders as "1..2 sec".
      var interval = quantizer.GetInterval(value);
      TryEnqueueTrackingRequest(new ParameterValueTrackingRequest(parameterName, presenter.GetIntervalPresentation(interval)));
    }

    /// <summary>
    /// Holds what a tracked lifetime's termination action needs to report its duration: the running
    /// stopwatch, and the quantizer and presenter that bucket its elapsed milliseconds.
    /// </summary>
    private class LifetimeDurationTrackingParameters
    {
      public Stopwatch Stopwatch { get; private set; }

      public string ParameterName { get; private set; }

      public IReadOnlyCollectionParameterValuesQuantizer MillisecondsQuantizer { get; private set; }

      public IReadOnlyCollectionParameterValuesPresenter MillisecondsPresenter { get; private set; }


      public LifetimeDurationTrackingParameters(
        Stopwatch stopwatch,
        string parameterName,
        IReadOnlyCollectionParameterValuesQuantizer millisecondsQuantizer,
        IReadOnlyCollectionParameterValuesPresenter millisecondsPresenter)
      {
        Stopwatch = stopwatch;
        ParameterName = parameterName;
        MillisecondsQuantizer = millisecondsQuantizer;
        MillisecondsPresenter = millisecondsPresenter;
      }
    }

    /// <summary>
    /// Maps each lifetime being timed to its parameters; guarded by myLifetimesDictionaryAccess,
    /// which both registration and the termination action take.
    /// </summary>
    private readonly IDictionary<Lifetime, LifetimeDurationTrackingParameters> myLifetimesDictionary =
      new Dictionary<Lifetime, LifetimeDurationTrackingParameters>();
    private readonly object myLifetimesDictionaryAccess = new object();

    public void TrackLifetimeDuration(
      Lifetime lifetime,
      string parameterName,
      IReadOnlyCollectionParameterValuesQuantizer millisecondsQuantizer,
      IReadOnlyCollectionParameterValuesPresenter millisecondsPresenter)
    {
      lock (myLifetimesDictionaryAccess)
      {
        // A lifetime can be timed only once at a time; a second call before it ends or is aborted
        // throws ApplicationException.
        if (myLifetimesDictionary.ContainsKey(lifetime))
          throw new ApplicationException("Try to track the duration of the lifetime that is already being tracked");

        var stopwatch = new Stopwatch();
        myLifetimesDictionary.Add(lifetime,
          new LifetimeDurationTrackingParameters(stopwatch, parameterName, millisecondsQuantizer, millisecondsPresenter));

        // On termination the entry is looked up again, and if AbortLifetimeDurationTracking
        // removed it, nothing is reported.
        lifetime.AddAction(() =>
        {
          LifetimeDurationTrackingParameters trackingParameters;
          lock (myLifetimesDictionaryAccess)
          {
            if (!myLifetimesDictionary.TryGetValue(lifetime, out trackingParameters))
              return;

            trackingParameters.Stopwatch.Stop();
            myLifetimesDictionary.Remove(lifetime);
          }

          // Reported after leaving the dictionary lock, so the queue lock is never taken while the
          // dictionary lock is held; the enabled check inside uses the setting as it is when the
          // lifetime ends.
          TrackCountableParameterValue(
            trackingParameters.ParameterName,
            (ulong)trackingParameters.Stopwatch.ElapsedMilliseconds,
            trackingParameters.MillisecondsQuantizer,
            trackingParameters.MillisecondsPresenter);
        });

        // The stopwatch starts only after the entry and termination action are registered, still
        // under the lock.
        stopwatch.Start();
      }
    }

    public void AbortLifetimeDurationTracking(Lifetime lifetime)
    {
      // Aborting requires a live lifetime; removing the entry means its later termination action
      // finds nothing and reports no duration.
      lifetime.AssertIsAlive();
      lock (myLifetimesDictionaryAccess)
      {
        myLifetimesDictionary.Remove(lifetime);
      }
    }

    #endregion

    #region ITrackingRequest interface

    private interface ITrackingRequest
    {
      void Execute(IActivityTrackingMonitor activityTrackingMonitor);
    }

    private class ActionTrackingRequest : ITrackingRequest
    {
      private readonly string myActionName;
      private readonly string myDetails;


      public ActionTrackingRequest(string actionName, string details)
      {
        myActionName = actionName;
        myDetails = details;
      }


      public void Execute(IActivityTrackingMonitor activityTrackingMonitor)
      {
        // Null or empty details select the overload without a details argument, so details are
        // passed only when they hold text.
        if (!string.IsNullOrEmpty(myDetails))
        {
          activityTrackingMonitor.TrackViewShown("Action", myActionName, myDetails);
        }
        else
        {
          activityTrackingMonitor.TrackViewShown("Action", myActionName);
        }
      }
    }

    private class ParameterValueTrackingRequest : ITrackingRequest
    {
      private readonly string myParameterName;
      private readonly string myPresentableValue;


      public ParameterValueTrackingRequest(string parameterName, string presentableValue)
      {
        myParameterName = parameterName;
        myPresentableValue = presentableValue;
      }


      public void Execute(IActivityTrackingMonitor activityTrackingMonitor)
      {
        activityTrackingMonitor.TrackStringValue("Parameters", myParameterName, myPresentableValue);
      }
    }

    private class EnvironmentTrackingRequest : ITrackingRequest
    {
      public void Execute(IActivityTrackingMonitor activityTrackingMonitor)
      {
        activityTrackingMonitor.TrackEnvironment();
      }
    }

    #endregion

    #region Queue processing

    private readonly Queue<ITrackingRequest> myTrackingRequestsQueue = new Queue<ITrackingRequest>();
    private readonly object myTrackingRequestsQueueAccess = new object();

    private void TryEnqueueTrackingRequest(ITrackingRequest request)
    {
      lock (myTrackingRequestsQueueAccess)
      {
        // A full queue drops the new request without telling the caller.
        if (myTrackingRequestsQueue.Count >= MaxQueuedTrackingRequestsCount)
          return;

        myTrackingRequestsQueue.Enqueue(request);
      }

      // The routine is woken after the lock is released, and only when a request was actually
      // added.
      myBackgroundRoutine.WakeUp();
    }

    private ITrackingRequest TryDequeueTrackingRequest()
    {
      ITrackingRequest request = null;
      lock (myTrackingRequestsQueueAccess)
      {
        if (myTrackingRequestsQueue.Count > 0)
        {
          request = myTrackingRequestsQueue.Dequeue();
        }
      }

      return request;
    }

    private void BackgroundRoutineAction()
    {
      // Loops until the queue is empty; each request is dequeued under the lock but executed
      // outside it, so callers can keep enqueuing while the monitor call runs.
      for (var request = TryDequeueTrackingRequest(); request != null; request = TryDequeueTrackingRequest())
      {
        request.Execute(myActivityTrackingMonitor);
        Thread.Sleep(TrackingRequestsExecutionInterval);
      }
    }

    #endregion
  }
}
