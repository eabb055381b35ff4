using System;
using System.Collections.Generic;
using System.IO;
using JetBrains.Application;
using JetBrains.Lifetimes;
using JetBrains.Profiler.ProfilingSessions.Sessions;
using JetBrains.ProfilingInstance;
using JetBrains.Util;

namespace JetBrains.Profiler.ProfilingSessions.ShellComponents.Sessions
{
  /// <summary>The programs the profiler must not connect to, by their full paths.</summary>
  [ShellComponent]
  public class ListOfFilesToPreventConnecting
  {
    private readonly HashSet<string> myFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    public void Add(Lifetime lifetime, string file) =>
      lifetime.Bracket(() => { lock (myFiles) myFiles.Add(file); }, () => { lock (myFiles) myFiles.Remove(file); });

    public bool Contains(string file)
    {
      lock (myFiles) return file != null && myFiles.Contains(file);
    }
  }

  [ShellComponent]
  public class CurrentSessionTrackerBuilder
  {
    public ICurrentSessionTracker Build(FileSystemPath sessionFolder) => new CurrentSessionTracker(sessionFolder);
  }

  /// <summary>
  /// The sessions of the IDE's profilings: each in a folder of its own under the snapshots store, and registered in
  /// the shell's session collection once it starts.
  /// </summary>
  [ShellComponent]
  public class DotTraceSessionProfilingViewers
  {
    private readonly SessionCollection mySessions;
    private readonly ISessionsSettingsProvider mySettings;

    public DotTraceSessionProfilingViewers(SessionCollection sessions, ISessionsSettingsProvider settings)
    {
      mySessions = sessions;
      mySettings = settings;
    }

    /// <summary>A new, empty folder of the snapshots store.</summary>
    public FileSystemPath CreateSessionFolder()
    {
      var store = mySettings.CurrentSnapshotsStore.Value;
      var name = "Session-" + DateTime.UtcNow.ToString("yyyyMMdd-HHmmss");
      var folder = store.Combine(name);
      for (var i = 2; Directory.Exists(folder.FullPath); i++)
        folder = store.Combine(name + "-" + i);
      Directory.CreateDirectory(folder.FullPath);
      return folder;
    }

    /// <summary>
    /// Registers the controller's session once it is made; with <see cref="ProfileInstanceOptions.OpenOnAnyProcessTermination"/>,
    /// each snapshot is handed to openArtefact when it is done.
    /// </summary>
    public IProfilerResultsHandler SessionController(Lifetime lifetime, ProfileInstanceOptions options, ICurrentSessionController sessionController,
      Action<IArtefact> openArtefact)
    {
      sessionController.SessionCreated.Advise(lifetime, mySessions.Register);
      sessionController.SnapshotDone.Advise(lifetime, done =>
      {
        if (options.OpenOnAnyProcessTermination)
          openArtefact(done.First);
      });
      return new DelegateResultHandler();
    }
  }

  /// <summary>The snapshots store: a folder of the user's temporary files unless set.</summary>
  [ShellComponent]
  public class SessionsSettingsProvider : ISessionsSettingsProvider
  {
    public SessionsSettingsProvider(Lifetime lifetime)
    {
      CurrentSnapshotsStore = new JetBrains.DataFlow.Property<FileSystemPath>(lifetime, "CurrentSnapshotsStore",
        FileSystemPath.Parse(Path.Combine(Path.GetTempPath(), "PerformanceSnapshots")));
    }

    public JetBrains.DataFlow.IProperty<FileSystemPath> CurrentSnapshotsStore { get; }

    public IEnumerable<FileSystemPath> OldStorePaths => new FileSystemPath[0];
  }
}
