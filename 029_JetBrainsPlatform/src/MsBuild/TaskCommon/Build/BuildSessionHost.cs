/*
 * Hosts an MSBuild session driven over the Rd protocol. The constructor configures loggers from
 * the session context, starts one BuildManager build, launches the event storage's ProceedArgs
 * loop on a background task, and binds the BeginBuild and ExecuteCopyTask handlers. Each
 * BeginBuild request becomes a ProjectInstance, built from context properties overridden by
 * request properties, then pended against the shared BuildManager and registered with the event
 * storage. When the submission finishes, the callback waits for the project's handle, gathers
 * items from cached configurations of the same project, processes the collected event args and
 * sets the RdTask. Failures are turned into an RdBuildResult with Success false instead of an
 * exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.DataFlow;
using JetBrains.Platform.MsBuild.TaskCommon.Build.BuildEvents;
using JetBrains.Platform.MsBuild.TaskCommon.Build.Impl;
using JetBrains.Platform.MsBuild.TaskCommon.ProjectModel;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Tasks;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Reflection;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Microsoft.Build.Execution;
using Microsoft.Build.Framework;
using Microsoft.Build.Logging;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build
{
  public class BuildSessionHost : MsBuildSession
  {
    private readonly JetBrains.Util.ILogger myLogger;

    private readonly ProjectsManager myProjectManager;
    private readonly RdBuildSessionContext myContext;

    private readonly BuildEventStorage myBuildEventStorage;

    private readonly BuildDataProcessor myBuildDataProcessor;

    /// <summary>
    /// One BuildManager serves the whole session; BeginBuild is called on it once in the
    /// constructor, and PendBuildRequest requires that call to have happened first.
    /// </summary>
    private readonly BuildManager myBuildManager;

    public BuildSessionHost(RdBuildSession protocolSession)
    {
      myBuildManager = new BuildManager();
      myLogger = Logger.GetLogger("Build");
      myLogger.Verbose("BuildSessionHost created");
      myLogger.Verbose("{0}", protocolSession.PrintToString(20));

      myContext = protocolSession.Context;
      myProjectManager = new ProjectsManager(new ProjectCollectionFactory(protocolSession.ToolsetContext));
      myBuildEventStorage = new BuildEventStorage(myLogger, protocolSession.RealtimeOutputEvents, protocolSession.RealtimeEvents);
      myBuildDataProcessor = new BuildDataProcessor(myLogger);

      // None means no importance filter (null); any other value is mapped by enum name, e.g.
      // RdMessageImportance.High parses to MessageImportance.High, so each name must also exist in
      // MessageImportance or Enum.Parse throws.
      MessageImportance? messageImportance = myContext.MessageImportance == RdMessageImportance.None
        ? (MessageImportance?) null
        : (MessageImportance) Enum.Parse(typeof (MessageImportance), myContext.MessageImportance.ToString());

      var logger = new OutOfProcLogger(myLogger, messageImportance, myBuildEventStorage);

      var loggers = new List<Microsoft.Build.Framework.ILogger>();
      // The two modes are exclusive: outside NewLogMode the OutOfProcLogger is a plain central
      // logger, while in NewLogMode it is only attached as the central side of a forwarding logger
      // record.
      if (!myContext.NewLogMode)
        loggers.Add(logger);

      var forwardingLoggerRecords = new List<ForwardingLoggerRecord>();
      if (myContext.NewLogMode)
      {
        Type loggerType;
        // The forwarding logger type carries the importance filter, so each RdMessageImportance
        // value needs its own type; an unknown value throws and aborts construction.
        switch (myContext.MessageImportance)
        {
          case RdMessageImportance.None:
            loggerType = typeof(ForwardingLoggeWithoutMessages);
            break;
          case RdMessageImportance.High:
            loggerType = typeof(ForwardingLoggerWithHighImportance);
            break;
          case RdMessageImportance.Normal:
            loggerType = typeof(ForwardingLoggerWithNormalImportance);
            break;
          case RdMessageImportance.Low:
            loggerType = typeof(ForwardingLoggerWithLowImportance);
            break;
          default:
            throw new ArgumentOutOfRangeException();
        }
        // The description names the type and its assembly file location so MSBuild can load the
        // forwarding logger itself; Quiet is the verbosity passed for it.
        var forwardingLoggerRecord = new ForwardingLoggerRecord(logger, new LoggerDescription(loggerType.FullName, null, loggerType.GetTypeInfo().Assembly.Location, null, LoggerVerbosity.Quiet));
        forwardingLoggerRecords.Add(forwardingLoggerRecord);
      }


      if (myContext.LogToFile)
      {
        // The file verbosity is mapped by enum name, as with message importance above.
        var loggerVerbosity = (LoggerVerbosity) Enum.Parse(typeof (LoggerVerbosity), myContext.FileLoggerVerbosity.ToString());
        var fileLogger = new FileLogger {Parameters = $"logfile={myContext.FileLoggerPath}", Verbosity= loggerVerbosity};
        loggers.Add(fileLogger);
      }


      // A BeginBuild failure is reported to the client as red output and an unexpected exception,
      // but construction continues and the handlers below are still bound.
      try
      {
        myBuildManager.BeginBuild(new BuildParameters
        {
          Loggers = loggers, 
          MaxNodeCount = myContext.NodeCount,
          ForwardingLoggers = forwardingLoggerRecords
        });
      }
      catch (Exception e)
      {
        protocolSession.Output.Fire(new RdOutputMessage(e.Message, RdConsoleColor.Red));
        protocolSession.UnexpectedException.Fire(e.Message);
      }

      // ProceedArgs runs on its own task; the continuation only logs cancellation or normal
      // completion and reports to the client only when the task faulted, joining each inner
      // exception's message and stack trace.
      Task.Factory.StartNew(myBuildEventStorage.ProceedArgs).ContinueWith(
        t =>
        {
          myLogger.Verbose("TASK DEAD: {0} {1} {2} {3}", t.IsCanceled, t.IsCompleted, t.IsFaulted, t.Exception);
          if (t.IsFaulted)
          {
            if (t.Exception != null)
            {
              var innerExceptions = t.Exception.InnerExceptions;
              var sb = new StringBuilder();
              foreach (var ex in innerExceptions)
              {
                sb.AppendLine(ex.AsString());
              }
              protocolSession.UnexpectedException.Fire(sb.ToString());
            }
            else
            {
              protocolSession.UnexpectedException.Fire("Task fault with Exception==NULL");
            }
          }
        });

      // The handler returns the RdTask at once; its result is set later, either synchronously on
      // failure or from the submission's completion callback.
      protocolSession.BeginBuild.Set((lt, req) =>
      {
        var rdTask = new RdTask<RdBuildResult>();
        myLogger.Trace("Protocol. request: {0}", req.PrintToString());

        ForEachRequest(req, rdTask, protocolSession);

        return rdTask;
      });

      var copyTaskExecutor = new CopyTaskExecutor(myLogger);
      protocolSession.ExecuteCopyTask.Set(copyTaskExecutor.Execute);
    }

    /// <summary>
    /// Catches failures raised before the submission starts (path parsing, project loading,
    /// PendBuildRequest) so the RdTask still receives a failed result; failures after ExecuteAsync
    /// are handled in HandleSubmissionFinished.
    /// </summary>
    private void ForEachRequest(RdBuildRequest request, RdTask<RdBuildResult> rdTask, RdBuildSession protocolSession)
    {
      try
      {
        BuildProject(request, rdTask, protocolSession);
      }
      catch (Exception e)
      {
        myLogger.Error(e);

        var result = new RdBuildResult(false, e.Message, null, new List<RdBuildProjectItem>(), new List<RdBuildEvent>(), new List<RdBuildOutputEvent>(), new List<RdCopyTaskResult>());
        myLogger.Trace("Protocol. responce: {0}", result.PrintToString());

        rdTask.Set(result);
      }
    }

    private void BuildProject(RdBuildRequest request, RdTask<RdBuildResult> rdTask, RdBuildSession protocolSession)
    {
      myLogger.Verbose("Start build project {0}", request.Path);

      var msBuildPath = new MsBuildPath(request.Path);
      if (msBuildPath.IsEmpty)
      {
        // Can't find project
        var result = OnBuildFailed(request, $"Can't parse project file path '{request.Path}'");
        rdTask.Set(result);
        return;
      }

      // Request properties override session properties with the same name, e.g.
      // Configuration=Debug in the context and Configuration=Release in the request yields
      // Release. ToDictionary throws if the context holds the same name twice.
      var allProperties = myContext.Properties.ToDictionary(x => x.Name, x => x.Value);
      foreach (var requestProperty in request.Properties)
        allProperties[requestProperty.Name] = requestProperty.Value;

      var project = myProjectManager.Load(msBuildPath, allProperties);
      var projectInstance = myProjectManager.LoadProjectInstance(project, msBuildPath, allProperties);
      foreach (var propertyName in myContext.PropertiesToEvaluate)
        projectInstance.ExpandString(propertyName);

      // Every request builds the single target configured in the session context.
      var data = new BuildRequestData(projectInstance, new[] {myContext.Target});
      var submission = myBuildManager.PendBuildRequest(data);

      var projectWithEvents = new ProjectWithEvents(request.Id, msBuildPath, projectInstance);
      // The project is registered with the event storage before ExecuteAsync, so its events are
      // listened for from the start of the build.
      myBuildEventStorage.AddProjectForListening(projectWithEvents);

      // The completion callback runs when MSBuild finishes the submission, not on the calling
      // thread; the state argument is unused.
      submission.ExecuteAsync(
        finishedSubmission => HandleSubmissionFinished(request, projectWithEvents, finishedSubmission, rdTask, protocolSession),
        null);
    }

    private void HandleSubmissionFinished(RdBuildRequest request, ProjectWithEvents projectWithEvents, BuildSubmission submission, RdTask<RdBuildResult> rdTask, RdBuildSession protocolSession)
    {
      try
      {
        // Only a non-successful result that carries an exception takes this early exit; a plain
        // build failure continues below and returns Success false along with its collected events
        // and items.
        if (submission.BuildResult.OverallResult != BuildResultCode.Success && submission.BuildResult.Exception != null)
        {
          protocolSession.Output.Fire(new RdOutputMessage(submission.BuildResult.Exception.Message, RdConsoleColor.Red));

          var result = OnBuildFailed(request, submission.BuildResult.Exception.AsString());
          myLogger.Trace("Protocol. responce: {0}", result.PrintToString());

          rdTask.Set(result);
          return;
        }

        myLogger.Verbose("Before wait for request in thread {0}: {1}", Thread.CurrentThread.ManagedThreadId, request);
        // The handle is an AutoResetEvent, so the wait returns true only once it has been
        // signalled; after one minute without a signal the request fails with its own message.
        var waitTimeout = TimeSpan.FromMinutes(1);
        var isWaitSucceed = projectWithEvents.WaitHandle.WaitOne(waitTimeout);
        if (!isWaitSucceed)
        {
          var msg = $"Can't receive project finished event {request.Path}";
          var result = OnBuildFailed(request, msg);
          rdTask.Set(result);
          return;
        }

        myLogger.Verbose("After wait for request {0}", request.Path);

        // Starts with the requested instance; the set avoids adding the same instance twice when
        // the config cache also holds it.
        var projectInstances = new HashSet<ProjectInstance> { projectWithEvents.ProjectInstance };
        try
        {
          // Collecting extra instances relies on reflection, so any error is only logged and the
          // result is built from the instances found so far.
          CollectAllProjectInstances(request.Path, projectInstances);
        }
        catch (Exception e)
        {
          myLogger.Error(e);
        }

        var buildDataResult = myBuildDataProcessor.Process(projectWithEvents.Args, projectWithEvents.ProjectFile);
        var buildResult = new RdBuildResult(
          submission.BuildResult.OverallResult == BuildResultCode.Success,
          string.Empty,
          CopyTaskGlobalPropertiesBuilder.GetCopyTaskGlobalProperties(projectWithEvents.ProjectInstance),
          AppropriateProjectItemsExtractor.GetItems(projectInstances),
          buildDataResult.Events,
          buildDataResult.BuildOutputEvents,
          buildDataResult.CopyTaskResults);

        myLogger.Verbose("Build completed for project {0}", request.Path);
        myLogger.Trace("Protocol. responce: {0}", buildResult.PrintToString());

        rdTask.Set(buildResult);
      }
      catch (Exception ex)
      {
        var result = OnBuildFailed(request, ex.AsString());

        myLogger.Trace("Protocol. responce: {0}", result.PrintToString());
        rdTask.Set(result);
      }
    }

    /// <summary>
    /// Reads BuildManager internals by field name (_configCache, _configurations, _lockObject) and
    /// returns silently when any of them is missing. Only instances whose FullPath equals the
    /// request path exactly, as an ordinal string comparison, are added.
    /// </summary>
    private void CollectAllProjectInstances(string projectFilePath, HashSet<ProjectInstance> projectInstances)
    {
      var configCache = myBuildManager.GetFieldOrPropertyValue("_configCache");
      if (configCache == null)
        return;

      var configurations = configCache.GetFieldOrPropertyValue("_configurations");
      if (configurations == null)
        return;

      // When no lock object field exists, the configurations collection itself is locked while its
      // values are enumerated.
      var collectionLocker = configCache.GetFieldOrPropertyValue("_lockObject") ?? configurations;

      lock (collectionLocker)
      {
        var allConfigurations = configurations.GetFieldOrPropertyValue("Values") as IEnumerable;
        if (allConfigurations == null)
          return;

        foreach (var item in allConfigurations)
        {
          var projectInstance = item.GetFieldOrPropertyValue("_project") as ProjectInstance;
          if (projectInstance != null && projectInstance.FullPath == projectFilePath)
          {
            projectInstances.Add(projectInstance);
          }
        }
      }
    }

    /// <summary>
    /// A failed result carries the message, null copy task global properties and empty item, event,
    /// output and copy task lists.
    /// </summary>
    private RdBuildResult OnBuildFailed(RdBuildRequest request, string message)
    {
      myLogger.Verbose("Build failed for project {0} with {1}", request.Path, message);
      return new RdBuildResult(false, message, null, new List<RdBuildProjectItem>(), new List<RdBuildEvent>(), new List<RdBuildOutputEvent>(), new List<RdCopyTaskResult>());
    }
  }
}
