using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Application.Threading;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Profile;
using JetBrains.Profiler.ProfilingSessions.Sessions;
using JetBrains.Profiler.ProfilingSessions.ShellComponents.Sessions;
using JetBrains.Util;

namespace JetBrains.ProfilingInstance
{
  /// <summary>Profilings controlled through the profiler's API: the cores connect to it themselves, so it needs no setting up.</summary>
  public class ApiController : ICustomProfilingViewer
  {
    public void BeforeProfilingStarted(Lifetime profilerLt, IHostProfileSubscription hostProfileSubscription)
    {
    }
  }

  /// <summary>Writes the cores' messages to the log file of the session's folder.</summary>
  public class PerformanceLogsController : ICustomProfilingViewer
  {
    private readonly FileSystemPath mySessionFolder;

    public PerformanceLogsController(IThreading threading, FileSystemPath sessionFolder)
    {
      mySessionFolder = sessionFolder;
    }

    public FileSystemPath LogFile => mySessionFolder.Combine("profiler.log");

    public void BeforeProfilingStarted(Lifetime profilerLt, IHostProfileSubscription hostProfileSubscription) =>
      hostProfileSubscription.Messages.Advise(profilerLt, message =>
      {
        Directory.CreateDirectory(mySessionFolder.FullPath);
        File.AppendAllText(LogFile.FullPath, message + Environment.NewLine);
      });
  }

  /// <summary>
  /// Keeps the session of a profiling: starts it with the first core, adds the snapshots the cores save, and tells the
  /// session controller and the results handler when the profiling ends.
  /// </summary>
  public class SessionDataHandler : ICustomProfilingViewer
  {
    private readonly ICurrentSessionController mySessionController;
    private readonly IProfilerResultsHandler myResultsHandler;

    public SessionDataHandler(IThreading threading, ICurrentSessionController sessionController, IProfilerResultsHandler resultsHandler)
    {
      mySessionController = sessionController;
      myResultsHandler = resultsHandler;
    }

    public void BeforeProfilingStarted(Lifetime profilerLt, IHostProfileSubscription hostProfileSubscription)
    {
      if (mySessionController is ICurrentSessionTracker tracker)
      {
        hostProfileSubscription.CoreConnected.Advise(profilerLt, _ =>
        {
          var configuration = (tracker as CoreEventsControlled)?.Configuration ?? (tracker as LifetimeControlled)?.Configuration;
          if (configuration != null)
            tracker.Start(configuration);
        });
        hostProfileSubscription.SnapshotSaved.Advise(profilerLt, saved => tracker.AddSnapshot(saved.First, saved.Second));
      }
      profilerLt.OnTermination(() =>
      {
        mySessionController.OnProfilingFinished(() => 0);
        myResultsHandler?.OnProfilingFinished(() => 0);
      });
    }
  }

  /// <summary>Keeps the profiler out of the listed programs: a core that connects from one of them is closed.</summary>
  public class ListOfFilesToPreventConnectingController : ICustomProfilingViewer
  {
    private readonly ListOfFilesToPreventConnecting myFiles;

    public ListOfFilesToPreventConnectingController(ListOfFilesToPreventConnecting files)
    {
      myFiles = files;
    }

    public void BeforeProfilingStarted(Lifetime profilerLt, IHostProfileSubscription hostProfileSubscription) =>
      hostProfileSubscription.CoreConnected.Advise(profilerLt, core =>
      {
        if (core is IMeasureCoreHostProfile measureCore && myFiles.Contains(core.ProfileeProcessInfo.Executable))
          measureCore.ExecuteCommand(MeasureCoreCommand.CloseProfiler);
      });
  }

  /// <summary>Hands the profiling on to a viewer, and disposes it when the profiling ends.</summary>
  public class DisposableController : ICustomProfilingViewer
  {
    private readonly IDisposable myDisposable;

    public DisposableController(IDisposable disposable)
    {
      myDisposable = disposable;
    }

    public void BeforeProfilingStarted(Lifetime profilerLt, IHostProfileSubscription hostProfileSubscription)
    {
      (myDisposable as ICustomProfilingViewer)?.BeforeProfilingStarted(profilerLt, hostProfileSubscription);
      profilerLt.OnTermination(myDisposable.Dispose);
    }
  }

  /// <summary>
  /// Sends commands to a profiling's measure cores: to the given one, or to every connected one. A command given
  /// while no core is connected waits for the first.
  /// </summary>
  public class MeasureProfilerCoresController : ICustomProfilingViewer, IDisposable
  {
    private readonly object myLock = new object();
    private readonly List<IMeasureCoreHostProfile> myCores = new List<IMeasureCoreHostProfile>();
    private readonly List<(MeasureCoreCommand Command, string CoreId)> myQueued = new List<(MeasureCoreCommand, string)>();
    private bool myDisposed;

    public void BeforeProfilingStarted(Lifetime profilerLt, IHostProfileSubscription hostProfileSubscription)
    {
      hostProfileSubscription.CoreConnected.Advise(profilerLt, core =>
      {
        if (!(core is IMeasureCoreHostProfile measureCore)) return;
        (MeasureCoreCommand, string)[] queued;
        lock (myLock)
        {
          myCores.Add(measureCore);
          queued = myQueued.ToArray();
          myQueued.Clear();
        }
        foreach (var (command, coreId) in queued)
          ExecuteOrQueueCommand(command, coreId);
      });
      hostProfileSubscription.CoreDisconnected.Advise(profilerLt, core =>
      {
        lock (myLock) myCores.Remove(core as IMeasureCoreHostProfile);
      });
    }

    public void ExecuteOrQueueCommand(MeasureCoreCommand command, string coreId = null)
    {
      IMeasureCoreHostProfile[] targets;
      lock (myLock)
      {
        if (myDisposed) return;
        if (myCores.Count == 0)
        {
          myQueued.Add((command, coreId));
          return;
        }
        targets = myCores.Where(core => coreId == null || core.CoreIdentity.CoreGuid.ToString() == coreId).ToArray();
      }
      foreach (var core in targets)
        core.ExecuteCommand(command);
    }

    public void Dispose()
    {
      lock (myLock)
      {
        myDisposed = true;
        myCores.Clear();
        myQueued.Clear();
      }
    }
  }
}
