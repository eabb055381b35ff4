/*
 * Turns a stream of recorded MSBuild event infos for one project into three result lists:
 * user-visible warnings and errors, output events, and deduplicated copy operations. Process makes
 * a single pass that sorts each info into one of three buckets, then hands each bucket to its own
 * builder. Copy messages are resolved against the target names gathered in that same pass, so
 * every info is read before any copy message is parsed. The parsing of copy messages is delegated
 * to a CopyTaskParser built with the same logger.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Platform.MsBuild.TaskCommon.Build.BuildEvents;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Util;
using ILogger = JetBrains.Util.ILogger;
using Microsoft.Build.Framework;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build.Impl
{
    public class BuildDataProcessor
    {
        private readonly ILogger myLogger;
        /// <summary>
        /// Created once per processor and reused by every Process call; it turns a copy message
        /// plus its target name into a copy result, or null.
        /// </summary>
        private readonly CopyTaskParser myCopyTaskParser;

        public BuildDataProcessor([NotNull] ILogger logger)
        {
            myLogger = logger;
            myCopyTaskParser = new CopyTaskParser(logger);
        }

        [NotNull]
        public BuildDataResult Process([NotNull] IEnumerable<IBuildEventArgsInfo> allInfos, [NotNull] MsBuildPath realProjectFileName)
        {
            // Each info lands in at most one bucket, because the first matching type check wins
            // and continue skips the rest. An info that implements the user interface is therefore
            // never also treated as a target or copy info, and infos of none of the three types
            // are dropped.
            List<IBuildEventArgsInfoForUser> allInfosForUser = new List<IBuildEventArgsInfoForUser>();
            Dictionary<int, string> targetIdToNames = new Dictionary<int, string>();
            List<BuildEventArgsWithCopyTaskInfo> buildEventArgsWithCopyTaskInfo = new List<BuildEventArgsWithCopyTaskInfo>();
            foreach (var buildEventArgsInfo in allInfos)
            {
                myLogger.Verbose("::Process event: {0}", buildEventArgsInfo);

                {
                    var buildEventArgsInfoForUser = buildEventArgsInfo as IBuildEventArgsInfoForUser;
                    if (buildEventArgsInfoForUser != null)
                    {
                        allInfosForUser.Add(buildEventArgsInfoForUser);
                        continue;
                    }
                }
                {
                    var eventArgsWithTargetInfo = buildEventArgsInfo as BuildEventArgsWithTargetInfo;
                    if (eventArgsWithTargetInfo != null)
                    {
                        // Indexer assignment rather than Add, so a repeated target id keeps the
                        // last name seen instead of throwing.
                        targetIdToNames[eventArgsWithTargetInfo.TargetId] = eventArgsWithTargetInfo.TargetName;
                        continue;
                    }
                }
                {
                    var eventArgsWithCopyTaskInfo = buildEventArgsInfo as BuildEventArgsWithCopyTaskInfo;
                    if (eventArgsWithCopyTaskInfo != null)
                    {
                        buildEventArgsWithCopyTaskInfo.Add(eventArgsWithCopyTaskInfo);
                        continue;
                    }
                }
            }

            var events = GetBuildEvents(realProjectFileName, allInfosForUser);
            var outputEvents = GetOutputEvents(realProjectFileName, allInfosForUser);
            // Runs only after the loop, so the target map is complete even when a copy message
            // came before the start of its target.
            var copyTaskResults = GetCopyTaskResults(realProjectFileName, buildEventArgsWithCopyTaskInfo, targetIdToNames);
            // The set becomes a list here, so duplicates are already gone; the list follows the
            // set's enumeration order, not event order.
            return new BuildDataResult(outputEvents,events, copyTaskResults.ToList());
        }

        [NotNull]
        private List<RdBuildOutputEvent> GetOutputEvents([NotNull] MsBuildPath realProjectFileName, [NotNull] List<IBuildEventArgsInfoForUser> allInfosForUser)
        {
            var buildOutputEvents = new List<RdBuildOutputEvent>();
            return buildOutputEvents;
        }

        [NotNull]
        private List<RdBuildEvent> GetBuildEvents([NotNull] MsBuildPath realProjectFileName, [NotNull] List<IBuildEventArgsInfoForUser> allInfosForUser)
        {
            var buildEvents = new List<RdBuildEvent>();

            // Without a project path no events are produced at all, not even errors and warnings.
            if (realProjectFileName.IsEmpty)
                return buildEvents;

            var path = realProjectFileName.FullPath;

            foreach (var buildEventArgsInfo in allInfosForUser)
            {
                // Infos that are not warnings or errors give null and are skipped, for example a
                // status or plain message info.
                var buildEvent = TryGetBuildEvent(buildEventArgsInfo.BuildEventArgs, path);

                if (buildEvent == null)
                    continue;

                buildEvents.Add(buildEvent);
            }

            return buildEvents;
        }

        [NotNull]
        private HashSet<RdCopyTaskResult> GetCopyTaskResults([NotNull] MsBuildPath realProjectFileName,
            [NotNull] List<BuildEventArgsWithCopyTaskInfo> buildEventArgsWithCopyTaskInfos,
            [NotNull] Dictionary<int, string> targetIdToNames)
        {
            var copyTaskResults = new HashSet<RdCopyTaskResult>();
            foreach (var eventArgsWithCopyTaskInfo in buildEventArgsWithCopyTaskInfos)
            {
                // Copy messages whose target id never appeared in a target-started info are
                // dropped before parsing.
                if (!targetIdToNames.ContainsKey(eventArgsWithCopyTaskInfo.TargetId)) continue;
                var targetName = targetIdToNames[eventArgsWithCopyTaskInfo.TargetId];
                var copyTaskResult = myCopyTaskParser.TryParseFromCopyTaskMessage(targetName, eventArgsWithCopyTaskInfo.Message, realProjectFileName);
                if (copyTaskResult == null)
                    continue;

                // Add returns false for a result equal to one already held, so repeated copy
                // messages for the same result are kept once and logged as skipped.
                bool added = copyTaskResults.Add(copyTaskResult);

                myLogger.Verbose("{0} {1}", added ? "added" : "skipped", copyTaskResult);
            }

            return copyTaskResults;
        }

        [CanBeNull]
        public static RdBuildEvent TryGetBuildEvent([NotNull] BuildEventArgs eventArgs, [NotNull] string projectPath)
        {
            // Only warnings and errors map to an event; both carry the given project path plus the
            // file, subcategory, line and column range and code from the args, and differ only in
            // event type. For any other args the method returns null, as its CanBeNull mark
            // allows.
            return eventArgs
                .Switch((BuildWarningEventArgs args) => new RdBuildEvent(RdBuildEventType.Warning, args.Message, projectPath, args.File, args.Subcategory, args.LineNumber, args.EndLineNumber, args.ColumnNumber, args.EndColumnNumber, args.Code))
                .Switch((BuildErrorEventArgs args) => new RdBuildEvent(RdBuildEventType.Error, args.Message, projectPath, args.File, args.Subcategory, args.LineNumber, args.EndLineNumber, args.ColumnNumber, args.EndColumnNumber, args.Code))
                as RdBuildEvent;
        }

        /// <summary>
        /// Plain holder for the three lists returned by Process; its fields are public and can be
        /// reassigned.
        /// </summary>
        public class BuildDataResult
        {
            public List<RdBuildEvent> Events;
            public List<RdCopyTaskResult> CopyTaskResults;
            public List<RdBuildOutputEvent> BuildOutputEvents;

            public BuildDataResult([NotNull] List<RdBuildOutputEvent> buildOutputEvents, [NotNull] List<RdBuildEvent> events, [NotNull] List<RdCopyTaskResult> copyTaskResults)
            {
                BuildOutputEvents = buildOutputEvents;
                Events = events;
                CopyTaskResults = copyTaskResults;
            }
        }
    }
}
