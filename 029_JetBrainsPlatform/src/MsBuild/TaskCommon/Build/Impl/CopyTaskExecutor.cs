/*
 * Replays a single recorded file copy by running MSBuild's own Copy task outside a build. The Copy
 * task and its TaskItem inputs are created by reflection from build assemblies beside the entry
 * assembly, trying several assembly names in turn. Global options are set by name only when they
 * have values, the one source and one destination come from the recorded copy result, and a
 * do-nothing build engine is attached before the task runs. Execute wraps all of this, so any
 * failure is logged and reported as false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Reflection;
using JetBrains.Util;
using Microsoft.Build.Framework;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build.Impl
{
    public class CopyTaskExecutor
    {
        private readonly ILogger myLogger;

        public CopyTaskExecutor([NotNull] ILogger logger)
        {
            myLogger = logger;
        }

        /// <summary>
        /// Returns the Copy task's own result; any exception, including the FileNotFoundException
        /// thrown when no candidate assembly works, is logged and turned into false.
        /// </summary>
        public bool Execute([NotNull] RdCopyTaskContext context)
        {
            try
            {
                var copyTask = GetCopyTaskWithFilledProperties(context.Properties, context.Data);
                return copyTask.Execute();
            }
            catch (Exception e)
            {
                myLogger.Error(e);
                return false;
            }
        }

        [CanBeNull]
        private static ITask TryGetCopyTask()
        {
            // Names are tried in list order, and the first that loads and yields an instance wins.
            var possibleTaskAssemblyNames = new List<string>()
            {
                "Microsoft.Build.Tasks.Core.dll", //.NET Core 2.0 SDK
                "Microsoft.Build.Tasks.dll", //.NET Core 1.1 SDK
                "Microsoft.Build.Tasks.v12.0.dll", //VS2013
                "Microsoft.Build.Tasks.v4.0.dll" //VS2012
            };

            foreach (var possibleTaskAssemblyName in possibleTaskAssemblyNames)
            {
                try
                {
                    // Candidates are looked for only in the directory of the entry assembly.
                    var whereFrameworkStandLocation = Assembly.GetEntryAssembly().Location;
                    var frameworkDirPath = Path.GetDirectoryName(whereFrameworkStandLocation);

                    if (frameworkDirPath == null) continue;

                    var buildTasksFilePath = Path.Combine(frameworkDirPath, possibleTaskAssemblyName);

                    // Loads into the default context; a missing file throws, and the catch moves
                    // on to the next name.
                    var buildTasksAssembly = AssemblyLoadContext.Default.LoadFromAssemblyPath(buildTasksFilePath);

                    var copyTaskType = buildTasksAssembly.GetType("Microsoft.Build.Tasks.Copy");

                    // If the type is absent, GetType returns null and CreateInstance throws, which
                    // also falls through to the next candidate.
                    var copyTask = Activator.CreateInstance(copyTaskType) as ITask;

                    return copyTask;
                }
                catch (Exception)
                {
                    //just try another possible task
                }
            }

            // Reached only when every name failed.
            return null;
        }

        [CanBeNull]
        private static ITaskItem TryGetCreateTaskitem(string content)
        {
            // Same probing as TryGetCopyTask, but builds a task item from the content string
            // through its one-argument constructor.
            var possibleUtilitiesAssemblyNames = new List<string>()
            {
                "Microsoft.Build.Utilities.Core.dll", //.NET Core 2.0 SDK
                "Microsoft.Build.Utilities.dll", //.NET Core 1.1 SDK
                "Microsoft.Build.Utilities.v12.0.dll", //VS2013
                "Microsoft.Build.Utilities.v4.0.dll" //VS2012
            };

            foreach (var possibleUtilitiesAssemblyName in possibleUtilitiesAssemblyNames)
            {
                try
                {
                    var whereFrameworkStandLocation = Assembly.GetEntryAssembly().Location;
                    var frameworkDirPath = Path.GetDirectoryName(whereFrameworkStandLocation);

                    if (frameworkDirPath == null) continue;

                    var buildTasksFilePath = Path.Combine(frameworkDirPath, possibleUtilitiesAssemblyName);

                    var buildTasksAssembly = AssemblyLoadContext.Default.LoadFromAssemblyPath(buildTasksFilePath);

                    var taskItemType = buildTasksAssembly.GetType("Microsoft.Build.Utilities.TaskItem");

                    var taskItem = Activator.CreateInstance(taskItemType, new object[] {content}) as ITaskItem;

                    return taskItem;
                }
                catch (Exception)
                {
                    //just try another possible assembly
                }
            }

            return null;
        }

        [NotNull]
        private static ITask GetCopyTaskWithFilledProperties([NotNull] RdCopyTaskGlobalProperties copyTaskGlobalProperties, [NotNull] RdCopyTaskResult copyTasksResult)
        {
            var copyTask = TryGetCopyTask();

            if (copyTask == null)
            {
                throw new FileNotFoundException("Assembly with \"Microsoft.Build.Tasks.Copy\" type not found.");
            }

            // Each option is set only when it has a value, so unset options keep the task's own
            // defaults.
            if (copyTaskGlobalProperties.SkipCopyUnchangedFiles.HasValue)
            {
                SetDynamicFieldOrProperty(copyTask, "SkipUnchangedFiles", copyTaskGlobalProperties.SkipCopyUnchangedFiles.Value);

            }

            if (copyTaskGlobalProperties.OverwriteReadOnlyFiles.HasValue)
            {
                SetDynamicFieldOrProperty(copyTask, "OverwriteReadOnlyFiles", copyTaskGlobalProperties.OverwriteReadOnlyFiles.Value);
            }

            if (copyTaskGlobalProperties.CopyRetryCount.HasValue)
            {
                // The recorded retry count goes to the task's member named Retries.
                SetDynamicFieldOrProperty(copyTask, "Retries", copyTaskGlobalProperties.CopyRetryCount.Value);
            }

            if (copyTaskGlobalProperties.CopyRetryDelayMilliseconds.HasValue)
            {
                SetDynamicFieldOrProperty(copyTask, "RetryDelayMilliseconds", copyTaskGlobalProperties.CopyRetryDelayMilliseconds.Value);
            }

            if (copyTaskGlobalProperties.CreateHardLinksForCopyLocalIfPossible.HasValue)
            {
                SetDynamicFieldOrProperty(copyTask, "UseHardlinksIfPossible", copyTaskGlobalProperties.CreateHardLinksForCopyLocalIfPossible.Value);
            }

            // One-element source array, paired with the one-element destination array below, so
            // the task copies exactly one file.
            var src = new ITaskItem[1];

            var sourceTaskItem = TryGetCreateTaskitem(copyTasksResult.Source);

            if (sourceTaskItem == null)
            {
                throw new FileNotFoundException("Assembly with \"Microsoft.Build.Utilities.TaskItem\" type not found.");
            }
            src[0] = sourceTaskItem;
            SetDynamicFieldOrProperty(copyTask, "SourceFiles", src);

            // The copy is driven by destination file, so the recorded destination file name is
            // used.
            var destinationPath = copyTasksResult.Destination;
            // A second item from the same probing; source and destination are distinct items.
            var destinationTaskItem = TryGetCreateTaskitem(destinationPath);

            if (destinationTaskItem == null)
            {
                throw new FileNotFoundException("Assembly with \"Microsoft.Build.Utilities.TaskItem\" type not found.");
            }

            SetDynamicFieldOrProperty(copyTask, "DestinationFiles", new[] {destinationTaskItem});

            // The task reports through this engine, which discards everything it is sent.
            copyTask.BuildEngine = new EmptyBuildEngine();

            return copyTask;
        }

        /// <summary>
        /// Wraps the reflection setter and swallows any failure, so a member that the loaded task
        /// lacks is left unset rather than stopping the copy.
        /// </summary>
        private static void SetDynamicFieldOrProperty(ITask copyTask, string name, object value)
        {
            try
            {
                ReflectionExtensions.SetDynamicFieldOrProperty(copyTask, name, value);
            }
            catch
            {
                //Just skip
            }
        }

        /// <summary>
        /// Minimal engine: every log call is dropped, BuildProjectFile reports success without
        /// building anything, and the four properties keep their default values (false, 0, 0 and
        /// null).
        /// </summary>
        private class EmptyBuildEngine : IBuildEngine
        {
            public void LogErrorEvent(BuildErrorEventArgs e)
            {
            }

            public void LogWarningEvent(BuildWarningEventArgs e)
            {
            }

            public void LogMessageEvent(BuildMessageEventArgs e)
            {
            }

            public void LogCustomEvent(CustomBuildEventArgs e)
            {
            }

            public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs)
            {
                return true;
            }

            public bool ContinueOnError { get; }
            public int LineNumberOfTaskNode { get; }
            public int ColumnNumberOfTaskNode { get; }
            public string ProjectFileOfTaskNode { get; }

        }
    }
}
