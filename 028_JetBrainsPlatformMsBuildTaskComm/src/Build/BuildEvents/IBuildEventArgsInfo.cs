/*
 * Defines the contract for build event data that carries the id of the project instance it belongs
 * to.
 */
using Microsoft.Build.Framework;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build.BuildEvents
{
  public interface IBuildEventArgsInfo
  {
    int ProjectInstanceId { get; }
  }
  
  public interface IBuildEventArgsInfoWithMsBuildEvent : IBuildEventArgsInfo
  {
    BuildEventArgs BuildEventArgs { get; }
  }
}
