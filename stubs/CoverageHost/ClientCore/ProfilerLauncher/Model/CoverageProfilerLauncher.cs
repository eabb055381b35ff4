// Stand-in for the native coverage profiler and its launcher: the profiler that instruments a program and writes the
// coverage of each test group can't be had. Plain: the program is started as it is, unprofiled; when it exits, a raw
// snapshot file (a header line, no data) is written beside the others and reported, then the end of profiling.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using JetBrains.Application.Progress;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Profile;
using JetBrains.ProfilingInstance;

namespace JetBrains.dotCover.ClientCore.ProfilerLauncher.Model
{
  public class CoverageProfilerLauncher : IProfilerLauncher, IConfigurationFactory
  {
    public const string RawSnapshotHeader = "raw coverage snapshot";

    private readonly string mySnapshotsFolder;

    public CoverageProfilerLauncher(string snapshotsFolder)
    {
      mySnapshotsFolder = snapshotsFolder;
    }

    /// <summary>The configurations started, in order.</summary>
    public List<CoverageConfiguration> Started { get; } = new List<CoverageConfiguration>();

    public ICoverageConfiguration CreateConfiguration(ConfigurationContext context) => new CoverageConfiguration();

    /// <summary>
    /// The stub ignores customViewer, hostUI and progressIndicator. The cast throws
    /// InvalidCastException for any configuration not made by CreateConfiguration.
    /// </summary>
    public IMeasureProfilingInstance StartProfiling(ICoverageConfiguration configuration, IProfilerResultsHandler resultsHandler,
      ICustomProfilingViewer customViewer, IHostUI hostUI, IProgressIndicator progressIndicator)
    {
      var coverageConfiguration = (CoverageConfiguration) configuration;
      lock (Started) Started.Add(coverageConfiguration);
      var startInfo = new ProcessStartInfo(coverageConfiguration.Executable, coverageConfiguration.Arguments)
      {
        WorkingDirectory = coverageConfiguration.WorkingDirectory,
        UseShellExecute = false,
        CreateNoWindow = true
      };
      foreach (var variable in coverageConfiguration.EnvironmentVariables)
        startInfo.EnvironmentVariables[variable.Key] = variable.Value;
      var instance = new ProfilingInstance(Process.Start(startInfo), mySnapshotsFolder);
      instance.AddProfilerResultsHandler(Lifetime.Eternal, resultsHandler);
      instance.WatchExit();
      return instance;
    }

    private class ProfilingInstance : IMeasureProfilingInstance
    {
      private readonly Process myProcess;
      private readonly string mySnapshotsFolder;
      private readonly List<IProfilerResultsHandler> myHandlers = new List<IProfilerResultsHandler>();

      public ProfilingInstance(Process process, string snapshotsFolder)
      {
        myProcess = process;
        mySnapshotsFolder = snapshotsFolder;
      }

      public int? ProcessId => myProcess.Id;

      public void AddProfilerResultsHandler(Lifetime lifetime, IProfilerResultsHandler handler) =>
        lifetime.Bracket(() => { lock (myHandlers) myHandlers.Add(handler); }, () => { lock (myHandlers) myHandlers.Remove(handler); });

      public void KillAllCores()
      {
        if (!myProcess.HasExited) myProcess.Kill();
      }

      /// <summary>
      /// The stub calls the handlers on this background thread once the process has exited. It
      /// copies the handler list only at that moment, so a handler removed before exit is never
      /// called.
      /// </summary>
      public void WatchExit() => new System.Threading.Thread(() =>
      {
        myProcess.WaitForExit();
        Directory.CreateDirectory(mySnapshotsFolder);
        var snapshot = Path.Combine(mySnapshotsFolder, $"coverage-{myProcess.Id}-{Guid.NewGuid():N}.dcvr");
        File.WriteAllText(snapshot, RawSnapshotHeader + Environment.NewLine);
        IProfilerResultsHandler[] handlers;
        lock (myHandlers) handlers = myHandlers.ToArray();
        foreach (var handler in handlers)
          (handler as ICoverageResultsHandler)?.OnSnapshotDone(new SnapshotDoneEventArgs(snapshot),
            new ProfileeProcessInfo(myProcess.Id, myProcess.StartInfo.FileName, myProcess.StartInfo.Arguments));
        var exitCode = myProcess.ExitCode;
        foreach (var handler in handlers)
          handler.OnProfilingFinished(() => exitCode);
      }) {IsBackground = true}.Start();
    }
  }
}
