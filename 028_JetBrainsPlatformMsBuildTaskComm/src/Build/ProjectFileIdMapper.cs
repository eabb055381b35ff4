/*
 * Ties each MSBuild project instance id to a real project file. A root instance maps to its own
 * file, and a child instance inherits its parent's file, so nested builds of a project count as
 * one group. Each file keeps a set of state records, one per instance id, and finish handling uses
 * it to tell when the whole group is done. A start whose parent is unknown is rejected so the
 * caller can retry it later. The class holds no lock; BuildEventStorage calls the started handler
 * under its project lock.
 */
using System.Collections.Generic;
using JetBrains.Util;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build
{
  public class ProjectFileIdMapper : IProjectFileIdStorage
  {
    private readonly ILogger myLogger;
    private readonly IDictionary<string, HashSet<ProjectStateRecord>> myRealProjectToAllMap = new Dictionary<string, HashSet<ProjectStateRecord>>();
    private readonly IDictionary<int, string> myIdToRealProjectMap = new Dictionary<int, string>();

    public ProjectFileIdMapper(ILogger logger)
    {
      myLogger = logger;
    }

    /// <summary>
    /// Returns false only when the parent id is positive and unmapped. Records of files not in
    /// trackableProjects start as finished, so only tracked instances wait for a finish event.
    /// </summary>
    public bool TryProcessProjectStartedEvent(string projectFile, int id, int parentId, Dictionary<string, ProjectWithEvents> trackableProjects)
    {
      if (parentId > 0)
      {
        if (!myIdToRealProjectMap.TryGetValue(parentId, out var parentProject))
          return false;

        myIdToRealProjectMap[id] = parentProject;
        // The parent's file always has a set here, because every mapped id was added together with
        // its file's set. A repeated start for the same id leaves the first record in place, since
        // records compare by Id.
        myRealProjectToAllMap[parentProject].Add(new ProjectStateRecord(id) {Finished = !trackableProjects.ContainsKey(projectFile)});
      }
      else
      {
        // A root start for an already mapped id changes nothing; a different file name, compared
        // case-sensitively, is only logged.
        if (myIdToRealProjectMap.TryGetValue(id, out var realProjectName))
        {
          if (realProjectName != projectFile)
            myLogger.Error("Unexpected project file. Id = {0}. ParentId={1}. Expected project = {2}. Received project={3}", id, parentId, realProjectName, projectFile);
        }
        else
        {
          myIdToRealProjectMap[id] = projectFile;
          var idsForProjectFile = new HashSet<ProjectStateRecord>
          {
            new ProjectStateRecord(id) { Finished = !trackableProjects.ContainsKey(projectFile)}
          };
          myRealProjectToAllMap[projectFile] = idsForProjectFile;
        }
      }

      return true;
    }

    public bool TryProcessProjectFinishedEvent(int id)
    {
      return myIdToRealProjectMap.ContainsKey(id);
    }

    /// <summary>
    /// Returns the stored set itself, so Finished changes made by the caller persist. For an
    /// unknown file it logs and returns a new empty set.
    /// </summary>
    public HashSet<ProjectStateRecord> GetProjectRecords(string projectFile)
    {
      if (myRealProjectToAllMap.TryGetValue(projectFile, out var projectRecords))
        return projectRecords;

      myLogger.Error("Can't find ids for project file {0}", projectFile);
      return new HashSet<ProjectStateRecord>();
    }

    IDictionary<string, HashSet<ProjectStateRecord>> IProjectFileIdStorage.RealProjectToAllMap => myRealProjectToAllMap;
    IDictionary<int, string> IProjectFileIdStorage.IdToRealProjectMap => myIdToRealProjectMap;

    /// <summary>
    /// Equality and hash use Id only, so Finished can change while the record sits in a HashSet.
    /// </summary>
    public class ProjectStateRecord
    {
      public readonly int Id;
      public bool Finished;

      public ProjectStateRecord(int id)
      {
        Id = id;
        Finished = false;
      }

      public bool Equals(ProjectStateRecord other)
      {
        return Id == other.Id;
      }

      public override bool Equals(object obj)
      {
        if (ReferenceEquals(null, obj)) return false;
        return obj is ProjectStateRecord && Equals((ProjectStateRecord) obj);
      }

      public override int GetHashCode()
      {
        return Id;
      }
    }
  }
}
