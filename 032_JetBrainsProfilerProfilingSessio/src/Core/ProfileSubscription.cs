using System;
using System.Collections.Generic;
using JetBrains.DataFlow;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Profile;
using JetBrains.ProfilingInstance;
using JetBrains.Util;

namespace JetBrains.Profiler.Profile
{
  /// <summary>How a profiler core can be closed.</summary>
  public enum CoreCloseWay
  {
    /// <summary>The core detaches and the process goes on.</summary>
    NotifyExit,

    /// <summary>The process is ended.</summary>
    StopByTerminate,
  }

  public enum MeasureCoreHostProfileStates
  {
    Connected,
    Profiling,
    ProfilingApi,
    Writing,
    Snapshotted,
    Disconnected,
    Error,
  }

  public sealed class CoreIdentity
  {
    public CoreIdentity(Guid coreGuid)
    {
      CoreGuid = coreGuid;
    }

    public Guid CoreGuid { get; }

    public override bool Equals(object obj) => obj is CoreIdentity other && other.CoreGuid == CoreGuid;
    public override int GetHashCode() => CoreGuid.GetHashCode();
    public override string ToString() => CoreGuid.ToString();
  }

  /// <summary>The profiler core in one profiled process.</summary>
  public interface ICoreHostProfile
  {
    CoreIdentity CoreIdentity { get; }
    ProfileeProcessInfo ProfileeProcessInfo { get; }
  }

  /// <summary>A performance or timeline profiler core: its state, and the commands it takes.</summary>
  public interface IMeasureCoreHostProfile : ICoreHostProfile
  {
    IProperty<MeasureCoreHostProfileStates> MeasureState { get; }
    bool CanClose(CoreCloseWay closeWay);
    void ExecuteCommand(MeasureCoreCommand command);
  }

  /// <summary>
  /// What a running profiling tells its viewers: the cores that connect and disconnect, the snapshots they write and
  /// download, and their messages. The native profiler's host raises these.
  /// </summary>
  public interface IHostProfileSubscription
  {
    ICollection<CoreCloseWay> SupportedCoreCloseWays { get; }
    ISignal<ICoreHostProfile> CoreConnected { get; }
    ISignal<ICoreHostProfile> CoreDisconnected { get; }
    ISignal<ICoreHostProfile> SnapshotDownloadStarted { get; }
    ISignal<Pair<ICoreHostProfile, double>> SnapshotDownloadProgress { get; }
    ISignal<ICoreHostProfile> SnapshotDownloadFinished { get; }

    /// <summary>A snapshot written and downloaded: its file and the process it is of.</summary>
    ISignal<Pair<FileSystemPath, ProfileeProcessInfo>> SnapshotSaved { get; }

    ISignal<MessageInfo> Messages { get; }
  }
}

namespace JetBrains.ProfilingInstance
{
  /// <summary>A command for the profiler cores.</summary>
  public enum MeasureCoreCommand
  {
    ApiConnect,
    CloseProfiler,
    ForceCloseProfiler,
    ApiPause,
    ApiResume,
    ApiKill,
    ApiRefresh,
    CloseTargetApplication,
  }
}
