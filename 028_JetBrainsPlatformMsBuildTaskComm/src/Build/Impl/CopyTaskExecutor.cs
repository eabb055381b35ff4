/*
 * Runs MSBuild's own Copy task for one recorded source and destination, outside any build. Execute
 * asks GetCopyTaskWithFilledProperties for a Copy instance, loaded by reflection from MSBuild
 * assemblies beside the entry executable. That method sets the optional parameters that have
 * values, wraps both paths in TaskItem objects from the Utilities assembly and attaches a build
 * engine that discards everything; Execute then runs the task. A missing assembly throws and ends
 * in a logged false result, while a parameter that cannot be set is skipped quietly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Reflection;
using JetBrains.Util;
using ILogger = JetBrains.Util.ILogger;
using Microsoft.Build.Framework;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build.Impl
{
  public class CopyTaskExecutor
  {
    /// <summary>
    /// Receives the exceptions thrown while the copy is being prepared or run.
    /// </summary>
    private readonly ILogger myLogger;

    public CopyTaskExecutor(ILogger logger)
    {
      myLogger = logger;
    }

    /// <summary>
    /// Returns the Copy task's own result, or false after logging when any step throws, including a
    /// missing assembly; callers never receive the exception.
    /// </summary>
    public bool Execute(RdCopyTaskContext context)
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
    
    private static ITask TryGetCopyTask()
    {
      // Candidate file names, in the order they are tried. The first one that loads and yields the
      // type wins, so the Core assembly is preferred.
      var copyTaskLoadList = new List<string>
        {
          "Microsoft.Build.Tasks.Core.dll",
          "Microsoft.Build.Tasks.dll",
          "Microsoft.Build.Tasks.v12.0.dll",
          "Microsoft.Build.Tasks.v4.0.dll"
        };
      foreach (var assemblyFileName in copyTaskLoadList)
        try
        {
          // Candidates are looked up only in the directory of the entry executable.
          string exePath = Assembly.GetEntryAssembly().Location;
          string dir = Path.GetDirectoryName(exePath);
          if (dir == null)
            continue;
          string path = Path.Combine(dir, assemblyFileName);

          Assembly assembly = Assembly.LoadFrom(path);
          Type copyTaskType = assembly.GetType("Microsoft.Build.Tasks.Copy");
          // A missing file, a load failure or a missing type (CreateInstance then throws on the
          // null type) is caught below, and the next name is tried.
          return Activator.CreateInstance(copyTaskType) as ITask;
        }
        catch (Exception)
        {
        }
      // Returns null when no candidate worked; the caller turns that into a FileNotFoundException.
      return null;
    }

    /// <summary>
    /// Runs the same search as TryGetCopyTask over the Utilities assemblies, building a TaskItem
    /// whose item spec is content through its single-string constructor.
    /// </summary>
    private static ITaskItem TryGetCreateTaskitem(string content)
    {
      var loadList = new List<string>
        {
          "Microsoft.Build.Utilities.Core.dll",
          "Microsoft.Build.Utilities.dll",
          "Microsoft.Build.Utilities.v12.0.dll",
          "Microsoft.Build.Utilities.v4.0.dll"
        };
      foreach (var assemblyFileName in loadList)
        try
        {
          string exePath = Assembly.GetEntryAssembly().Location;
          string dir = Path.GetDirectoryName(exePath);
          if (dir == null)
            continue;
          string path = Path.Combine(dir, assemblyFileName);

          Assembly assembly = Assembly.LoadFrom(path);
          Type taskItemType = assembly.GetType("Microsoft.Build.Utilities.TaskItem");

          return Activator.CreateInstance(taskItemType, content) as ITaskItem;
        }
        catch (Exception)
        {
        }
      return null;
    }

    /// <summary>
    /// The steps run in this order because the task must exist before its parameters are set. The
    /// build engine must also be attached before Execute is called, since the Copy task logs
    /// through it.
    /// </summary>
    private static ITask GetCopyTaskWithFilledProperties(RdCopyTaskGlobalProperties copyTaskGlobalProperties, RdCopyTaskResult copyTasksResult)
    {
      var copyTask = TryGetCopyTask();
      if(copyTask == null)
        throw new FileNotFoundException("Assembly with \"Microsoft.Build.Tasks.Copy\" type not found.");
      
      // Each optional parameter is set only when the project supplied a parseable value; otherwise
      // the Copy task keeps its default. For example, a CopyRetryCount of 3 becomes Retries = 3.
      if (copyTaskGlobalProperties.SkipCopyUnchangedFiles != null)
        SetDynamicFieldOrProperty(copyTask, "SkipUnchangedFiles", copyTaskGlobalProperties.SkipCopyUnchangedFiles.Value);

      if (copyTaskGlobalProperties.OverwriteReadOnlyFiles != null)
        SetDynamicFieldOrProperty(copyTask, "OverwriteReadOnlyFiles", copyTaskGlobalProperties.OverwriteReadOnlyFiles.Value);

      if (copyTaskGlobalProperties.CopyRetryCount != null)
        SetDynamicFieldOrProperty(copyTask, "Retries", copyTaskGlobalProperties.CopyRetryCount.Value);

      if (copyTaskGlobalProperties.CopyRetryDelayMilliseconds != null)
        SetDynamicFieldOrProperty(copyTask, "RetryDelayMilliseconds", copyTaskGlobalProperties.CopyRetryDelayMilliseconds.Value);

      if (copyTaskGlobalProperties.CreateHardLinksForCopyLocalIfPossible != null)
        SetDynamicFieldOrProperty(copyTask, "UseHardlinksIfPossible", copyTaskGlobalProperties.CreateHardLinksForCopyLocalIfPossible.Value);

      // SourceFiles is a one-element array, so each run copies exactly one file.
      var sourceItem = new ITaskItem[1];
      var source = TryGetCreateTaskitem(copyTasksResult.Source);
      if (source == null)
        throw new FileNotFoundException("Assembly with \"Microsoft.Build.Utilities.TaskItem\" type not found.");
      sourceItem[0] = source;
      SetDynamicFieldOrProperty(copyTask, "SourceFiles", sourceItem);

      // The Copy task is given the destination file, so the recorded destination file name is
      // used.
      var destination = TryGetCreateTaskitem(copyTasksResult.Destination);
      if (destination == null)
        throw new FileNotFoundException("Assembly with \"Microsoft.Build.Utilities.TaskItem\" type not found.");
      SetDynamicFieldOrProperty(copyTask, "DestinationFiles", new[] {destination});

      // The Copy task's log output goes to an engine that drops it, so only the boolean result
      // reports the outcome.
      copyTask.BuildEngine = new EmptyBuildEngine();

      return copyTask;
    }

    /// <summary>
    /// A minimal engine in which every log call does nothing. BuildProjectFile reports success
    /// without building anything, ContinueOnError is false, and the task-node location properties
    /// keep their defaults of 0 and null.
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

      public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties,
        IDictionary targetOutputs)
      {
        return true;
      }

      public bool ContinueOnError
      {
        get { return false; }
      }

      public int LineNumberOfTaskNode { get; private set; }
      public int ColumnNumberOfTaskNode { get; private set; }
      public string ProjectFileOfTaskNode { get; private set; }
    }

    /// <summary>
    /// Wraps the reflection setter and swallows any exception, so a parameter that cannot be set
    /// stays as it was and the copy still runs.
    /// </summary>
    private static void SetDynamicFieldOrProperty(ITask copyTask, string name, object value)
    {
      try
      {
        ReflectionExtensions.SetDynamicFieldOrProperty(copyTask, name, value);
      }
      catch (Exception)
      {
      }
    }
  }
}
