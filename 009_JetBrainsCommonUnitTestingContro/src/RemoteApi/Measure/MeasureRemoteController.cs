/*
 * Runs a remote profiling listener that profiled processes connect to, and steers their
 * measurement through one shared command state. The public command methods change that state.
 * Accept filters incoming connections and records each decision. When a connected profile becomes
 * ready, OnReady subscribes it to later state changes, so each new command starts or stops its
 * measurement. KillAll and StopSaveTerminate are terminal, and SetState ignores every change once
 * either is current. The dictionaries and state transitions are guarded by myLock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using JetBrains.Annotations;
using JetBrains.Collections;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Windows.RemoteApi;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Common.UnitTesting.ControlKindProviders.RemoteApi.Measure
{
  public class MeasureRemoteController : IMeasureRemoteController, IRemoteProfileCallbacks
  {
    /// <summary>
    /// Owns the listener: terminating it closes the remote profile, and every per-profile lifetime
    /// is nested inside it.
    /// </summary>
    private readonly LifetimeDefinition myLifetimeDef;
    private readonly Action<AlertArgs> myOnLogAlert;
    [NotNull] private readonly Func<IMeasureAcceptParameters, Acceptance> myConnectionsFilter;
    /// <summary>
    /// Holds the current command, and its change signal is what drives each ready profile.
    /// </summary>
    private readonly IProperty<ControllerState> myState;
    private readonly ILogger myLogger;

    public enum Acceptance
    {
      /// <summary>
      /// Exposing connection to manager
      /// </summary>
      Accept,

      /// <summary>
      /// Exposing connection to manager, but profiler will be unaware that profiling required.
      /// Also, detaching user from connection.
      /// </summary>
      AcceptButDontMeasure,

      /// <summary>
      /// Disposing connection silently
      /// </summary>
      Decline,
    }

    private enum Command
    {
      Measure,
      StopSave,
      StopDrop,
      StopContinue,
      KillAll,
      StopSaveTerminate
    }

    public MeasureRemoteController(Lifetime lifetime, Action<AlertArgs> onLogAlert = null,
      bool startImmediately = false, string startImmediatelyGroup = null,
      Func<IMeasureAcceptParameters, Acceptance> connectionsFilter = null)
    {
      // Each instance gets its own logger name from the static counter, so the first is
      // MeasureRemoteController0 and the second is MeasureRemoteController1.
      myLogger = Logger.GetLogger($"MeasureRemoteController{ourInstanceCounter++}");
      myOnLogAlert = onLogAlert;
      myConnectionsFilter = connectionsFilter ?? (_ => Acceptance.Accept);
      // Passing this object registers Accept, StateChanged and Alert as the callbacks for
      // connecting processes.
      var remoteProfile = RemoteProfileFactory.Create(RemoteProfileMode.Invasive, this);
      ConnectionString = remoteProfile.EndPoint.ToString();
      myLogger.Verbose("Started listening on: " + ConnectionString);

      // This lifetime is not nested in the lifetime parameter; it ends through the handler below
      // or the catch block.
      myLifetimeDef = Lifetime.Define();
      myLifetimeDef.Lifetime.OnTermination(() =>
      {
        remoteProfile.Close();
        myLogger.Verbose("Finished");
      });

      try
      {
        // The initial state is either Measure with the given group or StopDrop, which leaves new
        // connections idle.
        var immediately = startImmediately ? new ControllerState(Command.Measure, startImmediatelyGroup) : new ControllerState(Command.StopDrop);
        myState = new Property<ControllerState>(myLifetimeDef.Lifetime, "MeasureRemoteController.State", immediately);
        myState.LogChanges(myLifetimeDef.Lifetime, myLogger);
        // When the caller's lifetime ends, StopSaveTerminate is pushed first so subscribed
        // profiles stop with Save. Only then are the per-profile lifetimes ended and the listener
        // closed.
        lifetime.OnTermination(() =>
        {
          lock (myLock)
          {
            SetState(new ControllerState(Command.StopSaveTerminate));
            myLifetimeDef.Terminate();
          }
        });
      }
      catch (Exception e)
      {
        myLogger.LogExceptionSilently(e);
        // The listener already exists at this point, so it is closed before the exception is
        // rethrown.
        myLifetimeDef.Terminate();
        throw;
      }
    }

    public bool Accept(IAcceptParameters parameters)
    {
      var decision = AcceptInternal(parameters);
      if (myLogger.IsVerboseEnabled())
      {
        var message = new StringBuilder();
        message.AppendLine($"Incoming connection :'{decision}'");
        message.AppendLine("Process id: " + parameters.ConnectionInfo.ProcessId);
        message.AppendLine("Architecture: " + parameters.ConnectionInfo.Architecture);
        message.AppendLine("Core guid: " + parameters.ConnectionInfo.CoreGuid);
        message.AppendLine("Command line: " + parameters.ConnectionInfo.CommandLine);
        message.AppendLine("Is first process: " + parameters.ConnectionInfo.IsFirstProcess);
        message.AppendLine("Profile info: " + parameters.ConnectionInfo.ProfileInfo);
        message.AppendLine("Runtime version type: " + parameters.ConnectionInfo.Runtime.Type);
        message.AppendLine("Runtime version version: " + parameters.ConnectionInfo.Runtime.Version);
        myLogger.Verbose(message.ToString());
      }

      // Both Accept and AcceptButDontMeasure keep the connection, and only Decline rejects it.
      return decision != Acceptance.Decline;
    }

    private Acceptance AcceptInternal(IAcceptParameters parameters)
    {
      // Connections that are not measure connections are declined outright.
      if (!(parameters is IMeasureAcceptParameters measureParameters))
      {
        return Acceptance.Decline;
      }

      var customDecision = myConnectionsFilter.Invoke(measureParameters);
      // A Decline from the filter wins before the current state is even consulted.
      if (customDecision == Acceptance.Decline)
      {
        return Acceptance.Decline;
      }

      lock (myLock)
      {
        var state = myState.Value;
        switch (state.Command)
        {
          case Command.Measure:
            if (customDecision == Acceptance.Accept)
            {
              // Only a fully accepted connection starts measuring at once under the current group.
              // AcceptButDontMeasure skips this and only falls through to record its decision.
              measureParameters.SetStartImmediately(state.GroupName);
            }

            goto case Command.StopSave;
          case Command.StopSave:
          case Command.StopDrop:
          case Command.StopContinue:
            // The decision is remembered per connection so that OnReady can skip profiles accepted
            // without measuring.
            myAcceptance[measureParameters.ConnectionInfo] = customDecision;
            return customDecision;
          case Command.KillAll:
            // In the KillAll state a newly connecting process tree is killed and the connection
            // declined.
            Kill(measureParameters.ConnectionInfo);
            return Acceptance.Decline;
          case Command.StopSaveTerminate:
            return Acceptance.Decline;
          default:
            throw new ArgumentOutOfRangeException();
        }
      }
    }

    /// <summary>
    /// Immutable command plus group. ToString gives text such as "Measure: G1", or "StopDrop" when
    /// there is no group.
    /// </summary>
    private class ControllerState
    {
      [NotNull] public Command Command { get; }
      public string GroupName { get; }

      public ControllerState(Command command, string groupName = null)
      {
        Command = command;
        GroupName = groupName;
      }

      public override string ToString()
      {
        var message = new StringBuilder(Command.ToString());
        if (!string.IsNullOrEmpty(GroupName))
        {
          message.AppendFormat(": {0}", GroupName);
        }

        return message.ToString();
      }
    }

    private readonly object myLock = new object();
    /// <summary>
    /// Filled by AcceptInternal and emptied per connection in OnTerminating.
    /// </summary>
    private readonly IDictionary<RemoteConnectionInfo, Acceptance> myAcceptance = new Dictionary<RemoteConnectionInfo, Acceptance>();

    /// <summary>
    /// Uses reference equality on profile objects; each entry is removed again when its lifetime
    /// ends.
    /// </summary>
    private readonly IDictionary<IMeasureCoreRemoteProfile, LifetimeDefinition> myProfileLifetimes =
      new Dictionary<IMeasureCoreRemoteProfile, LifetimeDefinition>(ReferenceEqualityComparer<ICoreRemoteProfile>.Default);

    public string ConnectionString { get; }

    /// <summary>
    /// This has no effect once KillAll or StopSaveTerminate has been set.
    /// </summary>
    public void Measure(string groupName = null)
    {
      SetState(new ControllerState(Command.Measure, groupName));
    }

    public void StopDropSnapshot()
    {
      SetState(new ControllerState(Command.StopDrop));
    }

    public void StopSaveSnapshot()
    {
      SetState(new ControllerState(Command.StopSave));
    }

    public void StopContinueSnapshot()
    {
      SetState(new ControllerState(Command.StopContinue));
    }

    public void KillAll()
    {
      SetState(new ControllerState(Command.KillAll));
    }

    #region IRemoteProfileCallbacks

    public void StateChanged(CoreRemoteProfileState state, ICoreRemoteProfile profile)
    {
      // The cast assumes every profile reported to these callbacks is a measure profile.
      var remoteProfile = (IMeasureCoreRemoteProfile) profile;

      switch (state)
      {
        // Initializing and Unsupported are only logged; Ready and Terminating change the
        // bookkeeping.
        case CoreRemoteProfileState.Initializing:
          myLogger.Verbose("Process {0} is initializing", profile.ConnectionInfo.ProcessId);
          break;
        case CoreRemoteProfileState.Ready:
          myLogger.Verbose("Process {0} is ready", profile.ConnectionInfo.ProcessId);
          OnReady(remoteProfile);
          break;
        case CoreRemoteProfileState.Unsupported:
          myLogger.Verbose("Process {0} is unsupported", profile.ConnectionInfo.ProcessId);
          break;
        case CoreRemoteProfileState.Terminating:
          myLogger.Verbose("Process {0} is terminating", profile.ConnectionInfo.ProcessId);
          OnTerminating(remoteProfile);
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(state), state, null);
      }
    }

    /// <summary>
    /// Once the state is terminal, later commands are dropped. For example, after KillAll a call to
    /// Measure leaves the state at KillAll.
    /// </summary>
    private void SetState(ControllerState newState)
    {
      lock (myLock)
      {
        if (myState.Value.Command == Command.StopSaveTerminate)
        {
          return;
        }

        if (myState.Value.Command == Command.KillAll)
        {
          return;
        }

        myState.SetValue(newState);
      }
    }

    /// <summary>
    /// Kills the whole process tree by process id. Failures are logged and passed to the alert
    /// callback instead of thrown, because callers hold myLock.
    /// </summary>
    private void Kill(RemoteConnectionInfo info)
    {
      try
      {
        myLogger.Verbose("Killing process tree: " + info.ProcessId);
        var process = Process.GetProcessById((int) info.ProcessId);
        process.KillTree();
      }
      catch (Exception e)
      {
        myLogger.LogExceptionSilently(e);
        myOnLogAlert?.Invoke(new AlertArgs(e));
      }
    }

    /// <summary>
    /// Ending the profile's lifetime drops its state subscription and its dictionary entry; the
    /// acceptance record is then forgotten.
    /// </summary>
    private void OnTerminating(IMeasureCoreRemoteProfile profile)
    {
      lock (myLock)
      {
        if (myProfileLifetimes.TryGetValue(profile, out var lifetimeDef))
        {
          lifetimeDef.Terminate();
        }

        myAcceptance.Remove(profile.ConnectionInfo);
      }
    }

    private void OnReady(IMeasureCoreRemoteProfile profile)
    {
      lock (myLock)
      {
        // After termination has started, a newly ready profile is not subscribed.
        if (myState.Value.Command == Command.StopSaveTerminate)
        {
          return;
        }

        // A profile that becomes ready while KillAll is current is killed at once instead of
        // subscribed.
        if (myState.Value.Command == Command.KillAll)
        {
          Kill(profile.ConnectionInfo);
          return;
        }

        // A profile accepted without measuring is never subscribed, so later commands never reach
        // it.
        if (myAcceptance.TryGetValue(profile.ConnectionInfo, out var acceptance) && acceptance == Acceptance.AcceptButDontMeasure)
        {
          return;
        }

        // The per-profile lifetime ends either when the profile terminates or when the
        // controller's lifetime ends.
        var define = OuterLifetime.Define(myLifetimeDef);
        myProfileLifetimes.Add(profile, define);
        define.Lifetime.OnTermination(() => myProfileLifetimes.Remove(profile));

        // This handles each new state value set after subscription. A Measure state present at
        // accept time was already applied through SetStartImmediately.
        myState.Change.Advise_HasNew(define.Lifetime, args =>
        {
          try
          {
            switch (args.New.Command)
            {
              case Command.Measure:
                profile.Start(args.New.GroupName);
                break;

              case Command.StopSave:
              case Command.StopSaveTerminate:
                profile.Stop(MeasureStopMode.Save);
                break;

              case Command.StopDrop:
                profile.Stop(MeasureStopMode.Drop);
                break;
              case Command.KillAll:
                Kill(profile.ConnectionInfo);
                break;
              case Command.StopContinue:
                profile.Stop(MeasureStopMode.Continue);
                break;

              default:
                throw new ArgumentOutOfRangeException();
            }
          }
          catch (InvalidOperationException)
          {
          }
        });
      }
    }
    /// <summary>
    /// Alerts from any profile are forwarded to the optional callback and otherwise ignored.
    /// </summary>
    public void Alert(AlertArgs alertArgs, ICoreRemoteProfile affectedCoreProfile)
    {
      myOnLogAlert?.Invoke(alertArgs);
    }

    #endregion

    private static long ourInstanceCounter;
  }
}
