using Microsoft.Build.Evaluation;

namespace JetBrains.Platform.MsBuild.TaskCommon.ProjectModel
{
    public interface IProjectCollectionFactory
    {
        /// <summary>
        /// Each call supplies a project collection for evaluating projects.
        /// </summary>
        ProjectCollection Create();        
    }
}
