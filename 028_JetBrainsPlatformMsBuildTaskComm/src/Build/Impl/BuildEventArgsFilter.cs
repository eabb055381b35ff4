/*
 * Decides which MSBuild events are worth passing on and wraps each one in an info object.
 * TryGetFilteredArgsInfo can produce a user-facing entry and an internal entry. The user-facing
 * entry depends on the event kind and an optional importance threshold. The internal entry is made
 * for target starts and for messages whose sender is "Copy", so one event can yield both, one or
 * neither. CheckArgsPossiblyApplicable answers the same question as a yes/no without allocating
 * anything, so its private checks must stay in step with the Try methods.
 */
using System.Collections.Generic;
using JetBrains.Platform.MsBuild.TaskCommon.Build.BuildEvents;
using JetBrains.Util;
using Microsoft.Build.Framework;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build.Impl
{
  internal static class BuildEventArgsFilter
  {
    
    /// <summary>
    /// Returns an array of zero, one or two infos, with the user-facing one first. For example, a
    /// TargetStarted event with a Low threshold yields both a user message and a target info.
    /// </summary>
    public static ICollection<IBuildEventArgsInfo> TryGetFilteredArgsInfo(BuildEventArgs buildEvent, MessageImportance? applicableImportance)
    {
      var resLst = new LocalList<IBuildEventArgsInfo>();
      var forUserInfo = TryGetApplicableForUserArgsInfo(buildEvent, applicableImportance);
      if (forUserInfo != null)
        resLst.Add(forUserInfo);
      
      var internalInfo = TryGetApplicableForInternalCalculationArgsInfo(buildEvent);
      if (internalInfo != null)
        resLst.Add(internalInfo);

      return resLst.ToArray();
    }

    /// <summary>
    /// Message that can be sent for user
    /// </summary>    
    private static IBuildEventArgsInfo TryGetApplicableForUserArgsInfo(BuildEventArgs buildEvent, MessageImportance? applicableImportance)
    {
      // Warnings and errors always pass, even when no threshold is given.
      if (buildEvent is BuildWarningEventArgs || buildEvent is BuildErrorEventArgs)
        return new BuildEventArgsInfoImportantForUser(buildEvent);

      // Without a threshold, no other kind of event reaches the user.
      if (!applicableImportance.HasValue)
        return null;
      
      var importance = applicableImportance.Value;

      if (buildEvent is BuildStatusEventArgs)
      {
        // Status events are shown only when the threshold is Low, the most verbose setting.
        if (importance != MessageImportance.Low)
          return null;
        return new BuildEventArgsInfoMessageForUser(buildEvent);
      }

      var messageEvent = buildEvent as BuildMessageEventArgs;
      if (messageEvent != null)
      {
        // MessageImportance orders High=0, Normal=1, Low=2, so a larger value means less
        // important. With a Normal threshold, High and Normal messages pass and Low ones are
        // dropped.
        if (messageEvent.Importance > importance)
          return null;
        return new BuildEventArgsInfoMessageForUser(buildEvent);
      }

      return null;
    }

    private static IBuildEventArgsInfo TryGetApplicableForInternalCalculationArgsInfo(BuildEventArgs buildEvent)
    {
      var messageEvent = buildEvent as BuildMessageEventArgs;
      if (messageEvent != null)
      {
        // Messages from the sender "Copy" keep their text together with their target and project
        // instance ids. Those ids link them to the target-started info carrying the same ids.
        if (messageEvent.SenderName == "Copy")
        {
          return new BuildEventArgsWithCopyTaskInfo
            {
              Message = messageEvent.Message,
              TargetId = messageEvent.BuildEventContext.TargetId,
              ProjectInstanceId = messageEvent.BuildEventContext.ProjectInstanceId
            };
        }
        // Other messages get no internal info; a message event is never also a target-started
        // event, so returning here skips no later case.
        return null;
      }
      var targetStartedEvent = buildEvent as TargetStartedEventArgs;
      if (targetStartedEvent != null)
      {
        // A target start records its id, name and project instance, which pairs target ids with
        // target names.
        return new BuildEventArgsWithTargetInfo
          {
            TargetId = targetStartedEvent.BuildEventContext.TargetId,
            TargetName = targetStartedEvent.TargetName,
            ProjectInstanceId = targetStartedEvent.BuildEventContext.ProjectInstanceId
          };
      }
      return null;
    }

    /// <summary>
    /// True exactly when TryGetFilteredArgsInfo would return a non-empty collection, because the
    /// same conditions are tested in the same way.
    /// </summary>
    public static bool CheckArgsPossiblyApplicable(BuildEventArgs buildEvent, MessageImportance? applicableImportance)
    {
      return CheckApplicabilityForUserArgsInfo(buildEvent, applicableImportance)
              || CheckApplicabilityForInternalPurposes(buildEvent);
    }

    private static bool CheckApplicabilityForUserArgsInfo(BuildEventArgs buildEvent, MessageImportance? applicableImportance)
    {
      if ((buildEvent as BuildWarningEventArgs) != null || (buildEvent as BuildErrorEventArgs) != null)
        return true;

      if (!applicableImportance.HasValue)
        return false;

      var importance = applicableImportance.Value;

      if (buildEvent is BuildStatusEventArgs)
      {
        // Same rule as in the Try method: status events count only with a Low threshold.
        return importance == MessageImportance.Low;
      }

      var messageEvent = buildEvent as BuildMessageEventArgs;
      // Mirrors the Try method's rejection test: the message passes when its importance is at or
      // above the threshold, that is, when its value is not larger.
      return ((messageEvent != null) && (messageEvent.Importance <= importance));
    }

    private static bool CheckApplicabilityForInternalPurposes(BuildEventArgs buildEvent)
    {
      var targetStartedEvent = buildEvent as TargetStartedEventArgs;
      if (targetStartedEvent != null)
      {
        return true;
      }
      var messageEvent = buildEvent as BuildMessageEventArgs;
      if (messageEvent != null)
      {
        if (messageEvent.SenderName == "Copy")
        {
          return true;
        }
      }

      return false;
    }


  }
}
