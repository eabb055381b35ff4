/*
 * Wraps MSBuild event args, or custom copy and target info, as the items BuildEventStorage queues
 * and processes by project instance id. The two for-user subclasses add only a marker interface
 * and a ToString prefix. BuildEventStorage leaves the message variant out of the per-project lists
 * it hands back, and it routes events by these types. The copy and target classes carry no MSBuild
 * event, and their instance id is set directly.
 */
using JetBrains.Platform.MsBuild.TaskCommon.Build.Impl;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build.BuildEvents
{
  public class BuildEventArgsInfoWithMsBuildEvent : IBuildEventArgsInfoWithMsBuildEvent
  {
    public BuildEventArgsInfoWithMsBuildEvent(Microsoft.Build.Framework.BuildEventArgs buildEventArgs)
    {
      BuildEventArgs = buildEventArgs;
    }

    public override string ToString()
    {
      return $"BuildEventArgs: {BuildEventArgsToStringConverter.GetPresentableString(BuildEventArgs)}";
    }

    public Microsoft.Build.Framework.BuildEventArgs BuildEventArgs { get; private set; }
    /// <summary>
    /// Read from the wrapped event's context on each call; it is not cached.
    /// </summary>
    public int ProjectInstanceId => BuildEventArgs.BuildEventContext.ProjectInstanceId;
  }

  public class BuildEventArgsInfoImportantForUser : BuildEventArgsInfoWithMsBuildEvent, IBuildEventArgsInfoImportantForUser
  {
    public BuildEventArgsInfoImportantForUser(Microsoft.Build.Framework.BuildEventArgs buildEventArgs)
      : base(buildEventArgs)
    {
    }

    public override string ToString()
    {
      return $"ForUser Important: {base.ToString()}";
    }
  }

  public class BuildEventArgsInfoMessageForUser : BuildEventArgsInfoWithMsBuildEvent, IBuildEventArgsInfoMessageForUser
  {
    public BuildEventArgsInfoMessageForUser(Microsoft.Build.Framework.BuildEventArgs buildEventArgs)
      : base(buildEventArgs)
    {
    }

    public override string ToString()
    {
      return $"ForUser Message: {base.ToString()}";
    }
  }

  /// <summary>
  /// Plain settable data; the ProjectInstanceId given here decides which project's list the item
  /// joins.
  /// </summary>
  public class BuildEventArgsWithCopyTaskInfo : IBuildEventArgsInfo
  {
    public string Message { get; set; }
    public int TargetId { get; set; }
    public int ProjectInstanceId { get; set; }

    public override string ToString()
    {
      return $"CopyTaskInfo Id: {ProjectInstanceId}, TargetId: {TargetId}, Message: {Message}";
    }
  }

  public class BuildEventArgsWithTargetInfo : IBuildEventArgsInfo
  {
    public string TargetName { get; set; }
    public int TargetId { get; set; }
    public int ProjectInstanceId { get; set; }

    public override string ToString()
    {
      return $"TargetInfo TargetName: {TargetName}, TargetId: {TargetId}, ProjectInstanceId: {ProjectInstanceId}";
    }
  }
}
