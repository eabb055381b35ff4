using System;
using System.Linq;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Windows.Info;
using JetBrains.ProfilingInstance;
using JetBrains.Util;

namespace JetBrains.Profiler.ProfilingSessions.Sessions
{
  /// <summary>A session controller that a profiling's viewers start and add snapshots to.</summary>
  public interface ICurrentSessionTracker : ICurrentSessionController
  {
    /// <summary>Makes the session, once: its process is the configuration's program.</summary>
    void Start(ProfileConfiguration configuration);

    void AddSnapshot(FileSystemPath snapshot, ProfileeProcessInfo process);
  }

  /// <summary>Keeps the session of one profiling in its folder: made when it starts, finished when the profiling ends.</summary>
  public class CurrentSessionTracker : ICurrentSessionTracker
  {
    private readonly FileSystemPath mySessionFolder;

    public CurrentSessionTracker(FileSystemPath sessionFolder)
    {
      mySessionFolder = sessionFolder;
    }

    public ISignal<SessionData> SessionCreated { get; } = new Signal<SessionData>("SessionCreated");
    public ISignal<SessionData> SessionFinished { get; } = new Signal<SessionData>("SessionFinished");
    public ISignal<Pair<Artefact, ProfileeProcessInfo>> SnapshotDone { get; } = new Signal<Pair<Artefact, ProfileeProcessInfo>>("SnapshotDone");
    public SessionData Data { get; private set; }

    public void Start(ProfileConfiguration configuration)
    {
      if (Data != null) return;
      var type = configuration.Info is TimelineInfo ? ProfilingType.Timeline : ProfilingType.Performance;
      Data = new SessionData(mySessionFolder, ProgramName(configuration), new SessionConfiguration(type, configuration), DateTime.UtcNow);
      SessionCreated.Fire(Data);
    }

    public void AddSnapshot(FileSystemPath snapshot, ProfileeProcessInfo process)
    {
      if (Data == null) return;
      var artefact = Data.AddSnapshot(snapshot, process.Executable, process.CommandLine);
      SnapshotDone.Fire(Pair.Of(artefact, process));
    }

    public void OnProfilingFinished(ExitCodeGetter exitCodeGetter)
    {
      if (Data == null) return;
      Data.Finish();
      SessionFinished.Fire(Data);
    }

    /// <summary>The file name of the configuration's program; "" when it names none.</summary>
    private static string ProgramName(ProfileConfiguration configuration)
    {
      var fileName = configuration.Argument?.GetType().GetProperty("FileName")?.GetValue(configuration.Argument) as string;
      return string.IsNullOrEmpty(fileName) ? "" : System.IO.Path.GetFileName(fileName);
    }
  }

  /// <summary>A session controller whose session starts with the profiling and its configuration.</summary>
  public class CoreEventsControlled : SessionTrackerWrapper
  {
    public CoreEventsControlled(ICurrentSessionTracker tracker, ProfileConfiguration configuration) : base(tracker)
    {
      Configuration = configuration;
    }

    public ProfileConfiguration Configuration { get; }
  }

  /// <summary>
  /// A session controller for a launch of tests: its session starts with the configuration the launch gives, and
  /// finishes when the launch ends.
  /// </summary>
  public class LifetimeControlled : SessionTrackerWrapper
  {
    public LifetimeControlled(Lifetime lifetime, ICurrentSessionTracker tracker) : base(tracker)
    {
      lifetime.OnTermination(() => tracker.OnProfilingFinished(() => 0));
    }

    public void SetProfileConfiguration(ProfileConfiguration configuration) => Configuration = configuration;

    public ProfileConfiguration Configuration { get; private set; }

    /// <summary>The launch's profilings finish with the launch, not each on its own.</summary>
    public override void OnProfilingFinished(ExitCodeGetter exitCodeGetter)
    {
    }
  }

  public abstract class SessionTrackerWrapper : ICurrentSessionTracker
  {
    protected SessionTrackerWrapper(ICurrentSessionTracker tracker)
    {
      Tracker = tracker;
    }

    protected ICurrentSessionTracker Tracker { get; }

    public ISignal<SessionData> SessionCreated => Tracker.SessionCreated;
    public ISignal<SessionData> SessionFinished => Tracker.SessionFinished;
    public ISignal<Pair<Artefact, ProfileeProcessInfo>> SnapshotDone => Tracker.SnapshotDone;
    public SessionData Data => Tracker.Data;

    public void Start(ProfileConfiguration configuration) => Tracker.Start(configuration);
    public void AddSnapshot(FileSystemPath snapshot, ProfileeProcessInfo process) => Tracker.AddSnapshot(snapshot, process);
    public virtual void OnProfilingFinished(ExitCodeGetter exitCodeGetter) => Tracker.OnProfilingFinished(exitCodeGetter);
  }
}
