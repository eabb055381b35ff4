using System.Collections.Generic;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build
{
    /// <summary>
    /// Maps kept for resolving project files by integer id and for tracing a real project path to
    /// the state records linked with it.
    /// </summary>
    public interface IProjectFileIdStorage
    {
        IDictionary<string, HashSet<ProjectFileIdMapper.ProjectStateRecord>> RealProjectToAllMap { get; }

        IDictionary<int, string> IdToRealProjectMap { get; }
    }
}
