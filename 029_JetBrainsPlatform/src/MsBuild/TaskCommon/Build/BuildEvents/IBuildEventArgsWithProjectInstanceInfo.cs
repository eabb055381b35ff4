using Microsoft.Build.Framework;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build.BuildEvents
{
    public interface IBuildEventArgsInfo
    {
        /// <summary>
        /// Id of the project instance that raised the event.
        /// </summary>
        int ProjectInstanceId { get; }
    }

    public interface IBuildEventArgsInfoWithMsBuildEvent : IBuildEventArgsInfo
    {
        /// <summary>
        /// The underlying build event carried alongside the project instance id.
        /// </summary>
        BuildEventArgs BuildEventArgs { get; }
    }
}
