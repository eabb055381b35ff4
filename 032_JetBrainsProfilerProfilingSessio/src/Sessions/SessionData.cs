/*
 * Holds one profiling session: its folder, process name, configuration and times, the snapshots
 * taken in it as an observable list of artefacts, and the module names its processes reported. A
 * session counts as started as soon as it is built. Finish stamps the end time and clears
 * IsStarted; both are reactive properties with an eternal lifetime. Artefacts enter through
 * AddSnapshot and leave through the internal Remove, and TryDelete wipes the folder from disk
 * together with the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Configuration;
using JetBrains.Util;

namespace JetBrains.Profiler.ProfilingSessions.Sessions
{
  public partial class SessionData : ISessionData
  {
    private readonly ListEvents<Artefact> myArtifacts = new ListEvents<Artefact>("Artifacts");
    /// <summary>
    /// Case-insensitive, so module names that differ only in case count as one.
    /// </summary>
    private readonly HashSet<string> myModules = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>A session of no folder, program or configuration, started now.</summary>
    public SessionData() : this(FileSystemPath.Empty, "", new SessionConfiguration(ProfilingType.Performance, null), DateTime.UtcNow)
    {
    }

    public SessionData(FileSystemPath sessionFolder, string processName, SessionConfiguration configuration, DateTime startSessionTime)
    {
      SessionFolder = sessionFolder;
      ProcessName = processName;
      Configuration = configuration;
      StartSessionTime = startSessionTime;
      // The end time starts equal to the start time, so a running session reads as zero length
      // until Finish sets it.
      EndSessionTime = new Property<DateTime>(Lifetime.Eternal, "EndSessionTime", startSessionTime);
      IsStarted = new Property<bool>(Lifetime.Eternal, "IsStarted", true);
    }

    public FileSystemPath SessionIndex => SessionFolder.Combine("session.xml");
    public FileSystemPath SessionFolder { get; }
    public string ProcessName { get; }
    public SessionConfiguration Configuration { get; }
    public DateTime StartSessionTime { get; }
    public IProperty<DateTime> EndSessionTime { get; }
    public ICollectionEvents<Artefact> Artifacts => myArtifacts;
    public IProperty<bool> IsStarted { get; }

    /// <summary>The modules of the profiled processes, as their cores reported them.</summary>
    public ICollection<string> Modules => myModules;

    public void Finish()
    {
      EndSessionTime.Value = DateTime.UtcNow;
      IsStarted.Value = false;
    }

    public void SetSnapshotAnnotation(string snapshotName, string annotation)
    {
      // Matches on the snapshot file's name only, not its full path; the first match wins, and an
      // unknown name changes nothing.
      var artefact = myArtifacts.FirstOrDefault(a => a.Path.Name == snapshotName);
      if (artefact != null)
        artefact.Annotation.Value = annotation;
    }

    public Artefact AddSnapshot(FileSystemPath snapshotPath, string processName, string commandLine = null)
    {
      var artefact = new Artefact(snapshotPath, processName, commandLine, this);
      myArtifacts.Add(artefact);
      return artefact;
    }

    internal void Remove(Artefact artefact) => myArtifacts.Remove(artefact);

    /// <summary>Deletes the session's folder with its snapshots.</summary>
    public bool TryDelete()
    {
      try
      {
        // A missing folder is not an error: the list is still cleared and true is returned.
        if (Directory.Exists(SessionFolder.FullPath))
          Directory.Delete(SessionFolder.FullPath, true);
        myArtifacts.Clear();
        return true;
      }
      catch (IOException)
      {
        // An I/O failure such as a file in use leaves the artefact list untouched and reports
        // false, although a recursive delete may already have removed part of the folder.
        return false;
      }
      catch (UnauthorizedAccessException)
      {
        return false;
      }
    }

    /// <summary>
    /// True when any reported module name is in the given set; here the set's own comparer decides
    /// case, not the case-insensitive comparer of myModules.
    /// </summary>
    public bool ContainsModuleFrom(IReadOnlySet<string> moduleNames) => myModules.Any(moduleNames.Contains);

    public override string ToString() => ProcessName + " " + SessionFolder;
  }

  public partial class SessionConfiguration
  {
    public SessionConfiguration(ProfilingType profilingType, ProfileConfiguration profileConfiguration)
    {
      ProfilingType = profilingType;
      ProfileConfiguration = profileConfiguration;
    }

    public ProfilingType ProfilingType { get; }
    public ProfileConfiguration ProfileConfiguration { get; }
  }
}
