/*
 * Describes one profiling session: index and folder paths, process name, configuration, start
 * time, an observable end time, a start flag and an observable artefact collection. Operations
 * finish the session, name or annotate snapshots, add snapshots, delete, and check modules against
 * a set of names.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.DataFlow;
using JetBrains.Util;

namespace JetBrains.Profiler.ProfilingSessions.Sessions
{
  public interface ISessionData
  {
    FileSystemPath SessionIndex { get; }
    FileSystemPath SessionFolder { get; }
    string ProcessName { get; }
    SessionConfiguration Configuration { get; }
    DateTime StartSessionTime { get; }
    IProperty<DateTime> EndSessionTime { get; }
    ICollectionEvents<Artefact> Artifacts { get; }

    IProperty<bool> IsStarted { get; }

    void Finish();
    void SetSnapshotAnnotation(string snapshotName, string annotation);
    /// <summary>
    /// snapshotPath must not be null, while commandLine may be left out and then defaults to null.
    /// </summary>
    Artefact AddSnapshot([NotNull] FileSystemPath snapshotPath, string processName, string commandLine = null);
    bool TryDelete();

    bool ContainsModuleFrom(IReadOnlySet<string> moduleNames);
  }
}
