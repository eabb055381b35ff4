/*
 * Decides which MSBuild events are kept for later processing and wraps them in info objects. One
 * event may yield a user-facing info, chosen by event type and a verbosity threshold, and an
 * internal info for Copy task messages and target starts; TryGetFilteredArgsInfo collects both.
 * CheckArgsPossiblyApplicable answers the same question as a boolean without allocating. Its two
 * checks must stay in step with the two Try methods, or events would be admitted that yield
 * nothing, or be rejected though they would yield infos.
 */
using System.Collections.Generic;
using JetBrains.Platform.MsBuild.TaskCommon.Build.BuildEvents;
using JetBrains.Util;
using Microsoft.Build.Framework;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build.Impl
{
    internal static class BuildEventArgsFilter
    {
        [NotNull]
        public static ICollection<IBuildEventArgsInfo> TryGetFilteredArgsInfo([NotNull] BuildEventArgs buildEvent, [CanBeNull] MessageImportance? applicableImportance)
        {
            // Holds zero, one or two infos: a Copy message that also passes the verbosity check
            // gives both a user info and a copy info.
            var array = new LocalList<IBuildEventArgsInfo>();

            IBuildEventArgsInfo buildEventArgsInfoForUser = TryGetApplicableForUserArgsInfo(buildEvent, applicableImportance);
            if (buildEventArgsInfoForUser != null)
            {
                array.Add(buildEventArgsInfoForUser);
            }

            IBuildEventArgsInfo buildEventArgsInfoForInternalPurposes = TryGetApplicableForInternalCalculationArgsInfo(buildEvent);
            if (buildEventArgsInfoForInternalPurposes != null)
            {
                array.Add(buildEventArgsInfoForInternalPurposes);
            }



            return array.ToArray();
        }

        [CanBeNull]
        private static IBuildEventArgsInfo TryGetApplicableForUserArgsInfo(BuildEventArgs buildEvent, MessageImportance? applicableImportance)
        {
            //Always present Errors and Warnings
            if (buildEvent is BuildWarningEventArgs || buildEvent is BuildErrorEventArgs)
            {
                return new BuildEventArgsInfoImportantForUser(buildEvent);
            }

            //Other messages must be filtered by verbosity
            if (!applicableImportance.HasValue)
                return null;
            // MessageImportance orders High=0, Normal=1, Low=2, so a larger threshold value admits
            // more verbose output.
            var messageImportance = applicableImportance.Value;

            // Status events such as project, target and task start and finish are shown only at
            // the most verbose threshold, Low.
            if (buildEvent is BuildStatusEventArgs)
                return messageImportance == MessageImportance.Low
                    ? new BuildEventArgsInfoMessageForUser(buildEvent)
                    : null;

            var buildEventArgs = buildEvent as BuildMessageEventArgs;
            // Keeps messages at least as important as the threshold: with threshold Normal (1),
            // High (0) and Normal (1) pass and Low (2) is dropped.
            if (buildEventArgs != null)
                return buildEventArgs.Importance <= messageImportance
                    ? new BuildEventArgsInfoMessageForUser(buildEvent)
                    : null;

            return null;
        }

        [CanBeNull]
        private static IBuildEventArgsInfo TryGetApplicableForInternalCalculationArgsInfo([NotNull] BuildEventArgs buildEvent)
        {
            var buildEventArgs = buildEvent as BuildMessageEventArgs;
            if (buildEventArgs != null)
            {
                // The sender name must equal "Copy" exactly; only messages logged by that task
                // become copy infos.
                bool isCopyEventArgs = buildEventArgs.SenderName == "Copy";
                if (isCopyEventArgs)
                {
                    return new BuildEventArgsWithCopyTaskInfo()
                    {
                        Message = buildEventArgs.Message,
                        TargetId = buildEventArgs.BuildEventContext.TargetId,
                        ProjectInstanceId = buildEventArgs.BuildEventContext.ProjectInstanceId
                    };
                }

                // Messages from other senders stop here and never reach the target check below.
                return null;
            }

            var targetStartedEventArgs = buildEvent as TargetStartedEventArgs;
            if (targetStartedEventArgs != null)
            {
                // Records the pairing of target id and name that later tells which target a copy
                // message came from.
                return new BuildEventArgsWithTargetInfo()
                {
                    TargetId = targetStartedEventArgs.BuildEventContext.TargetId,
                    TargetName = targetStartedEventArgs.TargetName,
                    ProjectInstanceId = targetStartedEventArgs.BuildEventContext.ProjectInstanceId
                };
            }

            return null;
        }

        /// <summary>
        /// Cheap pre-check that allocates nothing; it mirrors TryGetFilteredArgsInfo, so any change
        /// to one side's rules must be made on the other as well.
        /// </summary>
        public static bool CheckArgsPossiblyApplicable([NotNull] BuildEventArgs buildEvent, [CanBeNull] MessageImportance? applicableImportance)
        {
            return CheckApplicabilityForUserArgsInfo(buildEvent, applicableImportance) || CheckApplicabilityForInternalPurposes(buildEvent);
        }

        private static bool CheckApplicabilityForUserArgsInfo(BuildEventArgs buildEvent, MessageImportance? applicableImportance)
        {
            //Always present Errors and Warnings
            if (buildEvent is BuildWarningEventArgs || buildEvent is BuildErrorEventArgs)
                return true;

            //Other messages must be filtered by verbosity
            if (!applicableImportance.HasValue)
                return false;

            var messageImportance = applicableImportance.Value;
            if (buildEvent is BuildStatusEventArgs)
                return messageImportance == MessageImportance.Low;

            var buildEventArgs = buildEvent as BuildMessageEventArgs;
            if (buildEventArgs != null)
                return buildEventArgs.Importance <= messageImportance;

            return false;
        }

        private static bool CheckApplicabilityForInternalPurposes([NotNull] BuildEventArgs buildEvent)
        {
            // Checks run in the reverse order of TryGetApplicableForInternalCalculationArgsInfo;
            // the outcome is the same because a TargetStartedEventArgs is never a
            // BuildMessageEventArgs.
            var updTargetEventArgs = buildEvent as TargetStartedEventArgs;
            if (updTargetEventArgs != null)
                return true;

            var buildEventArgs = buildEvent as BuildMessageEventArgs;
            if (buildEventArgs != null)
            {
                bool isCopyEventArgs = buildEventArgs.SenderName == "Copy";
                if (isCopyEventArgs)
                    return true;
            }

            return false;
        }
    }
}
