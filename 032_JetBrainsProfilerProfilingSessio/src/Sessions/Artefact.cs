using System;
using System.IO;
using JetBrains.Common.Util.Shell.Viewers;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.Profiler.ProfilingSessions.Sessions
{
  public partial class Artefact : IArtefact
  {
    public Artefact(FileSystemPath path, string processName, string commandLine, SessionData parentSession)
    {
      Path = path;
      ProcessName = processName;
      CommandLine = commandLine;
      ParentSession = parentSession;
      Annotation = new Property<string>(Lifetime.Eternal, "Annotation");
      CreationTimeUtc = File.Exists(path.FullPath) ? File.GetCreationTimeUtc(path.FullPath) : DateTime.UtcNow;
    }

    public DateTime CreationTimeUtc { get; }

    /// <summary>The file's last write; its creation when the file is gone.</summary>
    public DateTime ModificationTimeUtc => File.Exists(Path.FullPath) ? File.GetLastWriteTimeUtc(Path.FullPath) : CreationTimeUtc;

    public IProperty<string> Annotation { get; }
    public SessionData ParentSession { get; }
    public string ProcessName { get; }
    public string CommandLine { get; }
    public FileSystemPath Path { get; }

    /// <summary>Deletes the snapshot's file; false when it can't.</summary>
    public bool TryDelete()
    {
      try
      {
        if (File.Exists(Path.FullPath))
          File.Delete(Path.FullPath);
        return true;
      }
      catch (IOException)
      {
        return false;
      }
      catch (UnauthorizedAccessException)
      {
        return false;
      }
    }

    /// <summary>The IDE opens its snapshots in its own tabs; the standalone viewer is not part of it.</summary>
    public void OpenSnapshotInViewer(OpenSnapshotUtil openSnapshotUtil, string reason) =>
      throw new NotSupportedException("The standalone snapshot viewer is not part of the IDE");

    public override string ToString() => Path.FullPath;
  }
}
