using System;
using System.Collections.Generic;
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Profile;
using JetBrains.Profiler.Windows.HostParameters;
using JetBrains.Util;

namespace JetBrains.ProfilingInstance
{
  /// <summary>A viewer of a profiling: it is told of the profiling before it starts, and follows it through its subscription.</summary>
  public interface ICustomProfilingViewer
  {
    void BeforeProfilingStarted(Lifetime profilerLt, IHostProfileSubscription hostProfileSubscription);
  }

  /// <summary>Starts profilings on the profiler's host.</summary>
  [ShellComponent]
  public class ProfilingInstanceFactory
  {
    private readonly Lifetime myLifetime;
    private readonly IHostManager myHostManager;

    public ProfilingInstanceFactory(Lifetime lifetime, IHostManager hostManager)
    {
      myLifetime = lifetime;
      myHostManager = hostManager;
    }

    /// <summary>
    /// Starts the configuration's profiling on its host (the local one without host parameters), the viewers told of
    /// it first. Throws what the host throws.
    /// </summary>
    public IMeasureProfilingInstance StartProfile(ProfileConfiguration configuration, ICustomProfilingViewer[] viewers)
    {
      var profilingLifetime = myLifetime.CreateNested();
      try
      {
        var host = HostUtil.CreateHost(configuration.HostParameters ?? new LocalHostParameters(), profilingLifetime.Lifetime, myHostManager);
        var instance = new HostProfilingInstance(profilingLifetime);
        foreach (var viewer in viewers)
          viewer.BeforeProfilingStarted(profilingLifetime.Lifetime, instance);
        instance.Started(host.StartProfile(HostXmlUtil.ToXmlString(configuration)));
        return instance;
      }
      catch
      {
        profilingLifetime.Terminate();
        throw;
      }
    }
  }

  /// <summary>
  /// One profiling on the host, and its subscription: the host's profiler cores raise its signals. It ends when its
  /// lifetime does or when <see cref="Finish"/> is called, and tells its results handlers so.
  /// </summary>
  public class HostProfilingInstance : IMeasureProfilingInstance, IHostProfileSubscription
  {
    private readonly LifetimeDefinition myLifetime;
    private readonly List<IProfilerResultsHandler> myHandlers = new List<IProfilerResultsHandler>();
    private IHostProfile myProfile;
    private int myExitCode;
    private int? myProcessId;

    public HostProfilingInstance(LifetimeDefinition lifetime)
    {
      myLifetime = lifetime;
      CoreConnected.Advise(lifetime.Lifetime, core => myProcessId = myProcessId ?? core.ProfileeProcessInfo?.ProcessId);
      lifetime.Lifetime.OnTermination(() =>
      {
        IProfilerResultsHandler[] handlers;
        lock (myHandlers) handlers = myHandlers.ToArray();
        foreach (var handler in handlers)
          handler.OnProfilingFinished(() => myExitCode);
      });
    }

    public Lifetime Lifetime => myLifetime.Lifetime;

    /// <summary>The process of the first core that connected; null before.</summary>
    public int? ProcessId => myProcessId;

    /// <summary>The host's profiling; null until it started.</summary>
    public IHostProfile Profile => myProfile;

    public ICollection<CoreCloseWay> SupportedCoreCloseWays { get; } = new[] {CoreCloseWay.NotifyExit, CoreCloseWay.StopByTerminate};
    public ISignal<ICoreHostProfile> CoreConnected { get; } = new Signal<ICoreHostProfile>("CoreConnected");
    public ISignal<ICoreHostProfile> CoreDisconnected { get; } = new Signal<ICoreHostProfile>("CoreDisconnected");
    public ISignal<ICoreHostProfile> SnapshotDownloadStarted { get; } = new Signal<ICoreHostProfile>("SnapshotDownloadStarted");
    public ISignal<Pair<ICoreHostProfile, double>> SnapshotDownloadProgress { get; } = new Signal<Pair<ICoreHostProfile, double>>("SnapshotDownloadProgress");
    public ISignal<ICoreHostProfile> SnapshotDownloadFinished { get; } = new Signal<ICoreHostProfile>("SnapshotDownloadFinished");
    public ISignal<Pair<FileSystemPath, ProfileeProcessInfo>> SnapshotSaved { get; } = new Signal<Pair<FileSystemPath, ProfileeProcessInfo>>("SnapshotSaved");
    public ISignal<MessageInfo> Messages { get; } = new Signal<MessageInfo>("Messages");

    internal void Started(IHostProfile profile) => myProfile = profile;

    public void AddProfilerResultsHandler(Lifetime lifetime, IProfilerResultsHandler handler) =>
      lifetime.Bracket(() => { lock (myHandlers) myHandlers.Add(handler); }, () => { lock (myHandlers) myHandlers.Remove(handler); });

    public void KillAllCores()
    {
      myProfile?.Kill();
      Finish(-1);
    }

    /// <summary>The profiled processes have ended with the exit code.</summary>
    public void Finish(int exitCode)
    {
      myExitCode = exitCode;
      myLifetime.Terminate();
    }
  }

  /// <summary>What a session does with its snapshots by itself.</summary>
  public class ProfileInstanceOptions
  {
    /// <summary>Whether a snapshot opens when the process it is of ends, whichever process that is.</summary>
    public bool OpenOnAnyProcessTermination { get; private set; }

    public void AutoOpenAnyProcess() => OpenOnAnyProcessTermination = true;
  }
}
