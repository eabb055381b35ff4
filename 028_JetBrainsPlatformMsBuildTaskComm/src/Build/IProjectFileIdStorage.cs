/*
 * Defines storage for two maps: real project names to sets of project state records, and integer
 * ids to real project names.
 */
using System.Collections.Generic;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build
{
  public interface IProjectFileIdStorage
  {
    IDictionary<string, HashSet<ProjectFileIdMapper.ProjectStateRecord>> RealProjectToAllMap { get; }
    IDictionary<int, string> IdToRealProjectMap { get; }
  }
}
