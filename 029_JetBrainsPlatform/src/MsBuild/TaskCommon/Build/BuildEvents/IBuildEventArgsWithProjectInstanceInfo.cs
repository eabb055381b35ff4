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

    /// <summary>
    /// An event that is shown to the user (sent as it happens and kept for the build result).
    /// </summary>
    public interface IBuildEventArgsInfoForUser : IBuildEventArgsInfoWithMsBuildEvent
    {
    }

    public interface IBuildEventArgsInfoImportantForUser : IBuildEventArgsInfoForUser
    {
    }

    public interface IBuildEventArgsInfoMessageForUser : IBuildEventArgsInfoForUser
    {
    }
}
