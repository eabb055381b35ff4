/*
 * Ties each MSBuild project instance id to the top-level project file whose build produced it, and
 * keeps one set of instance records per file, each with a finished flag. Start events register
 * ids: a top-level id maps to its own file, and a child id inherits its parent's file but is
 * refused while the parent is unknown. A finish event only checks whether its id is known, and
 * callers mark records finished through the live set that GetProjectRecords returns.
 */
using System.Collections.Generic;
using JetBrains.Util;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build
{
  public class ProjectFileIdMapper : IProjectFileIdStorage
  {
    private readonly ILogger myLogger;

    private readonly IDictionary<string, HashSet<ProjectStateRecord>> myRealProjectToAllMap =
      new Dictionary<string, HashSet<ProjectStateRecord>>();

    private readonly IDictionary<int, string> myIdToRealProjectMap = new Dictionary<int, string>();

    /// <summary>
    /// Equality and hash use Id alone, so a set holds at most one record per instance id, and
    /// adding a duplicate keeps the existing record and its flag.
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

      public override int GetHashCode() => Id;
    }

    public ProjectFileIdMapper(ILogger logger)
    {
      myLogger = logger;
    }

    public bool TryProcessProjectStartedEvent(string projectFile, int id, int parentId, Dictionary<string, ProjectWithEvents> trackableProjects)
    {
      if (parentId > 0)
      {
        //sub project
        if (!myIdToRealProjectMap.TryGetValue(parentId, out var parentReal))
        {
          return false;
        }

        // The parent's file is always a key of myRealProjectToAllMap, because both tables are
        // filled together for top-level ids. A child whose own file is not tracked starts out
        // finished, so it never holds up its top-level project.
        myIdToRealProjectMap[id] = parentReal;
        myRealProjectToAllMap[parentReal].Add(new ProjectStateRecord(id){Finished = !trackableProjects.ContainsKey(projectFile)});
      }
      else
      {
        //main project
        if (myIdToRealProjectMap.TryGetValue(id, out var existedMain))
        {
          // A repeated top-level start with a known id leaves the existing records untouched.
          if (existedMain != projectFile)
          {
            myLogger.Error(
              "Unexpected project file. Id = {0}. ParentId={1}. Expected project = {2}. Received project={3}",
              id, parentId, existedMain, projectFile);
          }
        }
        else
        {
          myIdToRealProjectMap[id] = projectFile;
          var projectStates = new HashSet<ProjectStateRecord>{ new ProjectStateRecord(id){Finished = !trackableProjects.ContainsKey(projectFile)} };
          myRealProjectToAllMap[projectFile] = projectStates;
        }
      }

      return true;
    }

    public bool TryProcessProjectFinishedEvent(int id) => myIdToRealProjectMap.ContainsKey(id);

    public HashSet<ProjectStateRecord> GetProjectRecords(string projectFile)
    {
      if (myRealProjectToAllMap.TryGetValue(projectFile, out var projectIds))
      {
        return projectIds;
      }

      myLogger.Error("Can't find ids for project file {0}", projectFile);
      // A new, unstored empty set, so marking records in it has no effect.
      return new HashSet<ProjectStateRecord>();
    }

    IDictionary<string, HashSet<ProjectStateRecord>> IProjectFileIdStorage.RealProjectToAllMap =>
      myRealProjectToAllMap;

    IDictionary<int, string> IProjectFileIdStorage.IdToRealProjectMap => myIdToRealProjectMap;
  }
}
