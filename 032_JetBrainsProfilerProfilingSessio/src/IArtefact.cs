/*
 * Declares what a profiling artefact exposes: creation and modification times, an observable
 * annotation, its parent session, process name, command line and file path, with deletion and
 * opening in a viewer. IArtefactOpener opens concrete Artefact objects.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Common.Util.Shell.Viewers;
using JetBrains.DataFlow;
using JetBrains.Diagnostics;
using JetBrains.Util;

namespace JetBrains.Profiler.ProfilingSessions.Sessions
{
  public interface IArtefact
  {
    DateTime CreationTimeUtc { get; }
    DateTime ModificationTimeUtc { get; }
    IProperty<string> Annotation { get; }
    SessionData ParentSession { get; }
    string ProcessName { get; }
    string CommandLine { get; }
    FileSystemPath Path { get; }

    bool TryDelete();

    void OpenSnapshotInViewer([NotNull] OpenSnapshotUtil openSnapshotUtil, string reason);
  }

  public interface IArtefactOpener
  {
    void Open(Artefact artefact);
  }
}
