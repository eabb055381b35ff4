/*
 * Tracks the cores connected to a profiling session and turns the subscription's connect,
 * disconnect and measure-state signals into ordinary events. ConnectionsManager keeps the list of
 * cores under a lock and hands out copies of it. SelectedCoreContainer listens to those events to
 * rebuild a provider of measure-core processes and to forward the state changes that matter.
 * SnapshotsDownloadEvents relays the snapshot download signals, and ConnectionInfoAdapter flattens
 * a core's process info for display. Every signal subscription ends with the lifetime passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.Threading;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Profile;

namespace JetBrains.Profiler.ProfilingSessions.Core
{
  /// <summary>The cores connected to a profiling, and the changes of their states, for as long as the profiling lives.</summary>
  public class ConnectionsManager
  {
    private readonly object myLock = new object();
    private readonly List<ICoreHostProfile> myCores = new List<ICoreHostProfile>();

    public ConnectionsManager(Lifetime lifetime, IThreading threading, IHostProfileSubscription subscription)
    {
      // The core is added under the lock, but ConnectionAdded is raised outside it, so handlers
      // that read Cores already see the new core and do not run while the lock is held.
      subscription.CoreConnected.Advise(lifetime, core =>
      {
        lock (myLock) myCores.Add(core);
        ConnectionAdded?.Invoke(core);
        if (core is IMeasureCoreHostProfile measureCore)
        {
          // Each measure core gets a nested lifetime that ends either when that core disconnects
          // or when the outer lifetime ends; ending it stops the state subscription below.
          var coreLifetime = lifetime.CreateNested();
          // The comparison is by reference, so only this core's own disconnect terminates its
          // lifetime.
          ConnectionRemoved += removed =>
          {
            if (removed == core) coreLifetime.Terminate();
          };
          measureCore.MeasureState.Change.Advise(coreLifetime.Lifetime, args =>
          {
            // This skips the initial value, which has no Old, and changes to the same state, so
            // CoreStateChanged fires only on real transitions, for example Profiling to Writing
            // but not Profiling to Profiling.
            if (args.HasOld && !Equals(args.Old, args.New))
              CoreStateChanged?.Invoke(core, args.Old, args.New);
          });
        }
      });
      subscription.CoreDisconnected.Advise(lifetime, core =>
      {
        // The core is removed before ConnectionRemoved is raised, so Cores no longer lists it when
        // handlers run; removing a core that is not in the list does nothing.
        lock (myLock) myCores.Remove(core);
        ConnectionRemoved?.Invoke(core);
      });
    }

    public event Action<ICoreHostProfile> ConnectionAdded;
    public event Action<ICoreHostProfile> ConnectionRemoved;
    public event Action<ICoreHostProfile, MeasureCoreHostProfileStates, MeasureCoreHostProfileStates> CoreStateChanged;

    public IReadOnlyList<ICoreHostProfile> Cores
    {
      get
      {
        // Returns a copy, so callers can enumerate it without the lock, but the copy does not
        // follow later connects or disconnects.
        lock (myLock) return myCores.ToArray();
      }
    }

    /// <summary>Whether the state of every connected measure core (none when there are none) satisfies the predicate.</summary>
    public bool AllCoresStates(Func<MeasureCoreHostProfileStates, bool> predicate) =>
      Cores.OfType<IMeasureCoreHostProfile>().All(core => predicate(core.MeasureState.Value));

    /// <summary>The core of the connected process; null when none is.</summary>
    public Guid? GetCoreGuid(int processId) =>
      Cores.FirstOrDefault(core => core.ProfileeProcessInfo.ProcessId == processId)?.CoreIdentity.CoreGuid;
  }

  /// <summary>A connected process, as the selection of cores lists it.</summary>
  public sealed class CoreProcess
  {
    public CoreProcess(IMeasureCoreHostProfile core)
    {
      Core = core;
    }

    public IMeasureCoreHostProfile Core { get; }
  }

  /// <summary>
  /// The cores a profiling's commands go to: the connected measure cores whose process still profiles (not yet
  /// snapshotted, disconnected or failed).
  /// </summary>
  public class SelectedCoreContainer
  {
    private readonly ConnectionsManager myConnections;
    /// <summary>
    /// The provider starts as an empty array, so Processes has a value before any core connects.
    /// </summary>
    private readonly IDataController<IEnumerable<CoreProcess>> myProcesses = DataProviders.Create<IEnumerable<CoreProcess>>(new CoreProcess[0]);

    public SelectedCoreContainer(ConnectionsManager connections, IThreading threading)
    {
      myConnections = connections;
      // Any add or remove rebuilds the whole list rather than patching it.
      connections.ConnectionAdded += _ => Update();
      connections.ConnectionRemoved += _ => Update();
      connections.CoreStateChanged += (core, oldState, newState) =>
      {
        // A change is forwarded while the core counts as active, and also whenever it leaves
        // Profiling or Writing, so a move such as Writing to Snapshotted is still reported even
        // though the core is no longer active.
        if (IsActiveCore(core.CoreIdentity) || oldState == MeasureCoreHostProfileStates.Profiling || oldState == MeasureCoreHostProfileStates.Writing)
          CurrentCoreStateChanged?.Invoke(core, oldState, newState);
      };
    }

    public event Action<ICoreHostProfile, MeasureCoreHostProfileStates, MeasureCoreHostProfileStates> CurrentCoreStateChanged;

    public IDataProvider<IEnumerable<CoreProcess>> Processes => myProcesses;

    /// <summary>
    /// This counts every connected core, not only measure cores.
    /// </summary>
    public bool HaveAnyConnection => myConnections.Cores.Count > 0;

    public bool IsActiveCore(CoreProcess process) => IsActiveCore(process.Core.CoreIdentity);

    public bool IsActiveCore(CoreIdentity identity)
    {
      // The core is matched by identity among the currently connected measure cores, so a core
      // that has disconnected is not found and counts as inactive.
      var core = myConnections.Cores.OfType<IMeasureCoreHostProfile>().FirstOrDefault(c => c.CoreIdentity.Equals(identity));
      if (core == null)
        return false;
      var state = core.MeasureState.Value;
      return state != MeasureCoreHostProfileStates.Snapshotted && state != MeasureCoreHostProfileStates.Disconnected &&
             state != MeasureCoreHostProfileStates.Error;
    }

    /// <summary>
    /// Each call wraps every measure core in a new CoreProcess, so consumers receive a new list
    /// after each connect or disconnect, including one for a core that is not a measure core.
    /// </summary>
    private void Update() =>
      myProcesses.Value = myConnections.Cores.OfType<IMeasureCoreHostProfile>().Select(core => new CoreProcess(core)).ToList();
  }

  /// <summary>The downloads of snapshots from the cores, for as long as the profiling lives.</summary>
  public class SnapshotsDownloadEvents
  {
    public SnapshotsDownloadEvents(Lifetime lifetime, IHostProfileSubscription subscription)
    {
      subscription.SnapshotDownloadStarted.Advise(lifetime, core => SnapshotStarted?.Invoke(core));
      // The second item of the pair is the download progress, passed on as a double.
      subscription.SnapshotDownloadProgress.Advise(lifetime, pair => SnapshotStateChanged?.Invoke(pair.First, pair.Second));
      subscription.SnapshotDownloadFinished.Advise(lifetime, core => SnapshotFinished?.Invoke(core));
    }

    public event Action<ICoreHostProfile> SnapshotStarted;
    public event Action<ICoreHostProfile, double> SnapshotStateChanged;
    public event Action<ICoreHostProfile> SnapshotFinished;
  }

  /// <summary>A core's process as the front end lists it.</summary>
  public class ConnectionInfoAdapter
  {
    public ConnectionInfoAdapter(ICoreHostProfile core)
    {
      // A null executable becomes an empty string, which gives an empty name; for "bin/Foo.exe"
      // the name is "Foo".
      ProcessName = System.IO.Path.GetFileNameWithoutExtension(core.ProfileeProcessInfo.Executable ?? "");
      CommandLine = core.ProfileeProcessInfo.CommandLine;
      PId = core.ProfileeProcessInfo.ProcessId;
      ProfilerGuid = core.CoreIdentity.CoreGuid.ToString();
    }

    public string ProcessName { get; }
    public string CommandLine { get; }
    public int PId { get; }
    public string ProfilerGuid { get; }
  }
}
