/*
 * Wraps MSBuild build events, and records parsed from copy-task and target messages, in info
 * objects that implement the IBuildEventArgsInfo interface family. The base wrapper keeps the raw
 * event and reads the project instance id from its BuildEventContext. The two user-facing
 * subclasses change only the ToString prefix. The copy-task and target records are plain settable
 * property bags.
 */
using Microsoft.Build.Framework;
using JetBrains.Platform.MsBuild.TaskCommon.Build.Impl;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build.BuildEvents
{
  public class BuildEventArgsInfoMessageForUser : BuildEventArgsInfoWithMsBuildEvent, IBuildEventArgsInfoMessageForUser
  {
    public BuildEventArgsInfoMessageForUser(BuildEventArgs buildEventArgs)
      : base(buildEventArgs)
    {
    }
    /// <summary>
    /// The text nests the base wrapper's output, e.g. "ForUser Message: BuildEventArgs:
    /// &lt;presentable event text&gt;".
    /// </summary>
    public override string ToString() { return string.Format("ForUser Message: {0}", base.ToString()); }
  }

  public class BuildEventArgsInfoImportantForUser : BuildEventArgsInfoWithMsBuildEvent, IBuildEventArgsInfoImportantForUser
  {
    public BuildEventArgsInfoImportantForUser(BuildEventArgs buildEventArgs) : base(buildEventArgs)
    {
    }
    public override string ToString() { return string.Format("ForUser Important: {0}", base.ToString()); }
  }
  
  public class BuildEventArgsInfoWithMsBuildEvent : IBuildEventArgsInfoWithMsBuildEvent
  {
    public BuildEventArgsInfoWithMsBuildEvent(BuildEventArgs buildEventArgs) { BuildEventArgs = buildEventArgs; }
    public BuildEventArgs BuildEventArgs { get; private set; }
    public override string ToString() { return string.Format("BuildEventArgs: {0}", BuildEventArgsToStringConverter.GetPresentableString(BuildEventArgs)); }
    /// <summary>
    /// This is read from the event's BuildEventContext on every call, so a wrapper around an event
    /// with a null context throws here.
    /// </summary>
    public int ProjectInstanceId { get { return BuildEventArgs.BuildEventContext.ProjectInstanceId; } }
  }
  
  public class BuildEventArgsWithCopyTaskInfo : IBuildEventArgsInfo {
    public override string ToString() { return string.Format("CopyTaskInfo Id: {0}, TargetId: {1}, Message: {2}", ProjectInstanceId, TargetId, Message); }
    public string Message { get; set; }
    public int TargetId { get; set; }
    public int ProjectInstanceId { get; set; }
  }
  
  public class BuildEventArgsWithTargetInfo : IBuildEventArgsInfo
  {
    public string TargetName { get; set; }
    public int TargetId { get; set; }
    public int ProjectInstanceId { get; set; }
    public override string ToString() { return string.Format("TargetInfo TargetName: {0}, TargetId: {1}, ProjectInstanceId: {2}", TargetName, TargetId, ProjectInstanceId); }
  }
}
