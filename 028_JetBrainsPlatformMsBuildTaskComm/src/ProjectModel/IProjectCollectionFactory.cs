using Microsoft.Build.Evaluation;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel
{
  public interface IProjectCollectionFactory
  {
    /// <summary>
    /// Create a project collection for one-time use. After being used, the project collection must be disposed.
    /// </summary>
    ProjectCollection Create();
  }
}
