/*
 * Pairs a project's RdProjectId with its MsBuildPath; both values are set by the constructor, and
 * only code inside the class can change them.
 */
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Platform.MsBuildModel;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build
{
  internal class ProjectInfo
  {
    public ProjectInfo(RdProjectId id, MsBuildPath path)
    {
      Id = id;
      Path = path;
    }

    public RdProjectId Id { get; private set; }
    public MsBuildPath Path { get; private set; }
  }
}
