/*
 * Collects MSBuild event records arriving from any thread, processes them in one consumer loop and
 * routes them per project. AddProjectForListening registers the projects a caller waits on, and
 * AddEvent queues records. ProceedArgs drains the queue; for each record it stores it under its
 * instance id, passes start and finish events to a ProjectFileIdMapper that ties instance ids to a
 * top-level project file, and forwards user-facing events to the realtime sources. Events that
 * arrive before their project or parent is known are parked as orphans and retried whenever a
 * start event is accepted. When every instance id tied to a tracked project has finished, its
 * collected records go to that project's ProjectWithEvents and its wait handle is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using JetBrains.Platform.MsBuild.TaskCommon.Build.BuildEvents;
using JetBrains.Platform.MsBuild.TaskCommon.Build.Impl;
using JetBrains.Platform.MsBuild.TaskCommon.Utils;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Util;
using ILogger = JetBrains.Util.ILogger;
using Microsoft.Build.Framework;
using ProjectStartedEventArgs = Microsoft.Build.Framework.ProjectStartedEventArgs;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build
{
  public class BuildEventStorage
  {
    private readonly ILogger myLogger;
    private readonly ISource<RdOutputEventForProject> myRealtimeOutputEvents;
    private readonly ISource<RdBuildEventForProject> myRealtimeEvents;
    private readonly ProjectFileIdMapper myFileIdMapper;
    private readonly object mySyncObjectForNewEvents = new object();
    private readonly object mySyncForProjects = new object();
    /// <summary>
    /// Records kept per MSBuild instance id until the owning tracked project completes; like the
    /// orphan collections below, it is used only by the processing methods reached from
    /// ProceedArgs.
    /// </summary>
    private readonly Dictionary<int, List<IBuildEventArgsInfo>> myArgsPerProjects = new Dictionary<int, List<IBuildEventArgsInfo>>();
    /// <summary>
    /// Tracked projects keyed by full path, ignoring case; an entry is removed once its project
    /// completes.
    /// </summary>
    private readonly Dictionary<string, ProjectWithEvents> myProjectEvents = new Dictionary<string, ProjectWithEvents>(StringComparer.OrdinalIgnoreCase);
    private readonly Queue<IBuildEventArgsInfo> myAllArgs = new Queue<IBuildEventArgsInfo>();
    /// <summary>
    /// Auto-reset, so several AddEvent calls before the consumer wakes collapse into one signal;
    /// each wake drains the whole queue, so no record is lost.
    /// </summary>
    private readonly AutoResetEvent myNewArgsReceivedEvent = new AutoResetEvent(false);
    /// <summary>
    /// Start events whose parent id the mapper did not know yet, finish events whose own id was
    /// unknown, and user events whose project file could not be resolved, keyed by instance id.
    /// </summary>
    private readonly List<ProjectStartedEventArgs> myOrphanStartedEvents = new List<ProjectStartedEventArgs>();
    private readonly List<ProjectFinishedEventArgs> myOrphanFinishedEvents = new List<ProjectFinishedEventArgs>();
    private readonly Dictionary<int, List<IBuildEventArgsInfoForUser>> myOrphanForUserEvents = new Dictionary<int, List<IBuildEventArgsInfoForUser>>();

    /// <summary>
    /// Maps a tracked project's full path to the info whose Id is put on realtime events; it uses
    /// the default case-sensitive comparer, and this class never removes entries from it.
    /// </summary>
    private readonly Dictionary<string, ProjectInfo> myProjectMap = new Dictionary<string, ProjectInfo>();
    public BuildEventStorage(ILogger logger, ISource<RdOutputEventForProject> realtimeOutputEvents,
      ISource<RdBuildEventForProject> realtimeEvents)
    {
      myLogger = logger;
      myRealtimeOutputEvents = realtimeOutputEvents;
      myRealtimeEvents = realtimeEvents;
      myFileIdMapper = new ProjectFileIdMapper(logger);
    }

    /// <summary>
    /// Registering the same path again replaces the earlier ProjectWithEvents and request id.
    /// </summary>
    public void AddProjectForListening(ProjectWithEvents projectWithEvent)
    {
      lock (mySyncForProjects)
      {
        myLogger.Verbose("AddProjectForListening: {0}", projectWithEvent.ProjectFile);
        var fullPath = projectWithEvent.ProjectFile.FullPath;
        myProjectEvents[fullPath] = projectWithEvent;
        myProjectMap[fullPath] = new ProjectInfo(projectWithEvent.RequestId, projectWithEvent.ProjectFile);
      }
    }

    /// <summary>
    /// Producer side, callable from any thread; the lock keeps the queue consistent with the
    /// snapshot taken in ProceedArgs.
    /// </summary>
    public void AddEvent(IBuildEventArgsInfo argsInfo)
    {
      lock (mySyncObjectForNewEvents)
      {
        myAllArgs.Enqueue(argsInfo);
        myNewArgsReceivedEvent.Set();
      }
    }

    /// <summary>
    /// Never returns, so the calling thread is given over to this loop. Records are processed
    /// outside the lock, so producers are not held up while handlers run.
    /// </summary>
    public void ProceedArgs()
    {
      while (true)
      {
        myNewArgsReceivedEvent.WaitOne();
        List<IBuildEventArgsInfo> items;
        lock (mySyncObjectForNewEvents)
        {
          // Snapshot and clear happen under one lock, so a record added meanwhile lands in this
          // batch or in the next one, whose Set wakes the loop again.
          items = myAllArgs.ToList();
          myAllArgs.Clear();
        }

        foreach (var argsInfo in items)
        {
          ProcessEventArgs(argsInfo);
        }
      }
    }

    /// <summary>
    /// Runs in a fixed order: store the record, let a start or finish event update the id map, then
    /// deliver a user-facing event if its project file resolves, parking it otherwise.
    /// </summary>
    private void ProcessEventArgs(IBuildEventArgsInfo argsInfo)
    {
      myLogger.Verbose("ProcessEventArgs {0}: {1}", GetProcessAndThreadInfo(), argsInfo);
      var projId = argsInfo.ProjectInstanceId;
      List<IBuildEventArgsInfo> oldEventStorage;
      if (!myArgsPerProjects.TryGetValue(projId, out oldEventStorage))
      {
        oldEventStorage = new List<IBuildEventArgsInfo>();
        myArgsPerProjects[projId] = oldEventStorage;
      }
      // User messages are only forwarded in realtime and never become part of the project's final
      // record list.
      if (!(argsInfo is IBuildEventArgsInfoMessageForUser))
        oldEventStorage.Add(argsInfo);

      if (!(argsInfo is IBuildEventArgsInfoWithMsBuildEvent eventArgs)) return;
      eventArgs.BuildEventArgs
        .Switch<ProjectStartedEventArgs>(ProcessProjectStartedEventArgs)
        .Switch<ProjectFinishedEventArgs>(finishedArgs =>
        {
          // A finish for an instance id the mapper has never seen is parked and retried in
          // ProcessOrphanFinishedEvents after a later start is accepted.
          if (!TryAddProjectFinishedEventArgs(finishedArgs))
          {
            myLogger.Verbose("Finished orphans added. {0} {1}", projId, finishedArgs.ProjectFile);
            myOrphanFinishedEvents.Add(finishedArgs);
            DumpIdState();
            return;
          }
          ProcessProjectFinishedEventArgs(finishedArgs);
          // The id is known now, so user events parked under it can be delivered.
          ProcessOrphanUserEvents(projId);
        });
      if (!(argsInfo is IBuildEventArgsInfoForUser argsForUser)) return;
      IProjectFileIdStorage fileIdStorage = myFileIdMapper;
      if (fileIdStorage == null) return;
      // Resolution goes from instance id to top-level file through the mapper, then to project
      // info through myProjectMap; if either lookup fails, the event is parked.
      if (!fileIdStorage.IdToRealProjectMap.TryGetValue(projId, out var projFile))
      {
        AddEventToOrphans(projId, argsForUser);
        return;
      }

      ProjectInfo projInfo;
      lock (mySyncForProjects)
      {
        if (!myProjectMap.TryGetValue(projFile, out projInfo))
        {
          AddEventToOrphans(projId, argsForUser);
          return;
        }
      }
      SendEvent(argsForUser, projFile, projId, projInfo, "on time");

    }

    /// <summary>
    /// Args that BuildDataProcessor turns into a build event go to the build-event source; anything
    /// else is sent as a plain output message built from the args' Message. Both are tagged with
    /// projInfo.Id, not the MSBuild instance id.
    /// </summary>
    private void SendEvent(IBuildEventArgsInfoForUser argsForUser, string projFile, int projId,
      ProjectInfo projInfo, string logMessageInfo)
    {
      var rdBuildEvent = BuildDataProcessor.TryGetBuildEvent(argsForUser.BuildEventArgs, projFile);
      if (rdBuildEvent != null)
      {
        myLogger.Info("REALTIME event {0} {1} {2}", logMessageInfo, projId, rdBuildEvent);
        myRealtimeEvents.Fire(new RdBuildEventForProject(projInfo.Id, rdBuildEvent));
      }
      else
      {
        myLogger.Info("REALTIME message {0} {1} {2}", logMessageInfo, projId, argsForUser);
        var rdBuildOutputEvent =
          new RdBuildOutputEvent(RdOutputEventType.Message, argsForUser.BuildEventArgs.Message);
        myRealtimeOutputEvents.Fire(new RdOutputEventForProject(projInfo.Id, rdBuildOutputEvent));
      }
    }

    private void AddEventToOrphans(int projId, IBuildEventArgsInfoForUser argsForUser)
    {
      if (!myOrphanForUserEvents.TryGetValue(projId, out var events))
      {
        events = new List<IBuildEventArgsInfoForUser>();
        myOrphanForUserEvents[projId] = events;
      }

      events.Add(argsForUser);
    }

    /// <summary>
    /// An accepted start can unblock parked starts of its children, and those can unblock parked
    /// finishes; user events parked under the started id are delivered as well.
    /// </summary>
    private void ProcessProjectStartedEventArgs(ProjectStartedEventArgs projectStartedEventArgs)
    {
      var isStartedProcessed = TryAddProjectStartedEventArgs(projectStartedEventArgs);
      if (isStartedProcessed)
      {
        ProcessOrphanEvents();
        ProcessOrphanUserEvents(projectStartedEventArgs.BuildEventContext.ProjectInstanceId);
      }
      else
      {
        myOrphanStartedEvents.Add(projectStartedEventArgs);
      }
    }

    private bool TryAddProjectStartedEventArgs(ProjectStartedEventArgs projectStartedEventArgs)
    {
      var projId = projectStartedEventArgs.BuildEventContext.ProjectInstanceId;
      var projFile = projectStartedEventArgs.ProjectFile;
      myLogger.Verbose("Project started: {0}", projFile);
      lock (mySyncForProjects)
      {
        if (myProjectEvents.ContainsKey(projFile))
        {
          myLogger.Verbose("Project started Contains: {0}", projFile);
        }
      }

      // Parent id 0 marks a top-level build; a missing parent context or a non-positive parent
      // instance id both count as top-level.
      var parentId = 0;
      var parentContext = projectStartedEventArgs.ParentProjectBuildEventContext;
      if (parentContext != null && parentContext.ProjectInstanceId > 0)
      {
        parentId = parentContext.ProjectInstanceId;
      }

      bool isSuccessfull;
      lock (mySyncForProjects)
      {
        // The mapper reads myProjectEvents to decide whether the new record starts out finished,
        // so it runs under the same lock that AddProjectForListening writes under.
        isSuccessfull = myFileIdMapper.TryProcessProjectStartedEvent(projFile, projId, parentId, myProjectEvents);
      }
      if (!isSuccessfull)
      {
        myLogger.Verbose("Started orphans added.  {0} {1} {2}", projId, parentId, projFile);
      }

      return isSuccessfull;
    }

    /// <summary>
    /// Completes a tracked project only when all its instance records are finished. Example:
    /// tracked A starts as id 1 and re-enters itself as child id 2, giving open records {1, 2}.
    /// Finishing 2 marks it and returns. Finishing 1 then finds none open, moves the stored records
    /// of ids 1 and 2 into A's Args, stops tracking A and sets its wait handle.
    /// </summary>
    private void ProcessProjectFinishedEventArgs(ProjectFinishedEventArgs projectFinishedEventArgs)
    {
      myLogger.Verbose("Project finished: {0}", projectFinishedEventArgs.ProjectFile);
      var projFile = projectFinishedEventArgs.ProjectFile;
      lock (mySyncForProjects)
      {
        // Finishes for untracked files stop here; the mapper created their records already
        // finished.
        if (!myProjectEvents.TryGetValue(projFile, out var projectWithFile)) return;
        var projPath = projectWithFile.ProjectFile;
        var allProjectRecords = myFileIdMapper.GetProjectRecords(projPath.FullPath);
        //get correct Info
        var projectRecord =
          allProjectRecords.FirstOrDefault(r => r.Id == projectFinishedEventArgs.BuildEventContext.ProjectInstanceId);
        // Throws for a finish whose id is not recorded under this file, and for a second finish of
        // the same id.
        if (projectRecord == null)
          throw new InvalidOperationException(
            $"Receive finish event for invalid project: {projPath}");
        if (projectRecord.Finished)
          throw new InvalidOperationException(
            $"Receive finish event for already finished project: {projPath}");

        projectRecord.Finished = true;

        var hasMoreProjects = allProjectRecords.Any(x => !x.Finished);
        if (hasMoreProjects) return;

        myLogger.Verbose("Project finished Contains: {0}. Connected ids: {1}",
          projectFinishedEventArgs.ProjectFile, string.Join(", ", allProjectRecords));
        var argsInfos = new List<IBuildEventArgsInfo>();
        foreach (var finishedProjectInfo in allProjectRecords)
        {
          if (myArgsPerProjects.TryGetValue(finishedProjectInfo.Id, out var argsInfo))
          {
            argsInfos.AddRange(argsInfo);
            myArgsPerProjects.Remove(finishedProjectInfo.Id);
          }
        }
        
        projectWithFile.Args.AddRange(argsInfos);
        myProjectEvents.Remove(projFile);
        // Set last, after Args is filled, so a waiter woken by the handle sees the full list.
        projectWithFile.WaitHandle.Set();
      }
    }

    private bool TryAddProjectFinishedEventArgs(ProjectFinishedEventArgs projectFinishedEventArgs)
    {
      var projId = projectFinishedEventArgs.BuildEventContext.ProjectInstanceId;
      return myFileIdMapper.TryProcessProjectFinishedEvent(projId);
    }

    private void ProcessOrphanEvents()
    {
      ProcessOrphanStartedEvents();
      ProcessOrphanFinishedEvents();
    }

    /// <summary>
    /// Retries parked starts until a pass accepts none, which resolves chains. Example: with parked
    /// [C (id 3, parent 2), B (id 2, parent 1)] after id 1 registers, the first pass fails C and
    /// accepts B, and the recursive pass then accepts C.
    /// </summary>
    private void ProcessOrphanStartedEvents()
    {
      var removed = new List<ProjectStartedEventArgs>();
      foreach (var startedEvent in myOrphanStartedEvents)
      {
        if (TryAddProjectStartedEventArgs(startedEvent))
        {
          myLogger.Verbose("Started orphans removed. {0} {1}",
            startedEvent.ProjectFile, startedEvent.BuildEventContext.ProjectInstanceId);
          removed.Add(startedEvent);
        }
      }
      // Removal waits until after the loop because a List cannot be modified while foreach
      // enumerates it.
      if (removed.Any())
      {
        foreach (var startedEvent in removed)
        {
          myOrphanStartedEvents.Remove(startedEvent);
        }
        ProcessOrphanStartedEvents();
      }
    }

    /// <summary>
    /// Only checks whether each parked id is now known; accepted finishes then go through the
    /// normal finish handling and delivery of their parked user events.
    /// </summary>
    private void ProcessOrphanFinishedEvents()
    {
      var removed = new List<ProjectFinishedEventArgs>();
      foreach (var finishedEvent in myOrphanFinishedEvents)
      {
        if (TryAddProjectFinishedEventArgs(finishedEvent))
        {
          myLogger.Verbose("Finished orphans removed. {0} {1}",
            finishedEvent.ProjectFile, finishedEvent.BuildEventContext.ProjectInstanceId);
          removed.Add(finishedEvent);
        }
      }

      foreach (var finishedEvent in removed)
      {
        myOrphanFinishedEvents.Remove(finishedEvent);
        ProcessProjectFinishedEventArgs(finishedEvent);
        ProcessOrphanUserEvents(finishedEvent.BuildEventContext.ProjectInstanceId);
      }
    }

    /// <summary>
    /// If the id or its file still cannot be resolved, the parked events stay in place so a later
    /// start or finish can retry them.
    /// </summary>
    private void ProcessOrphanUserEvents(int projId)
    {
      if (myOrphanForUserEvents.TryGetValue(projId, out var events))
      {
        IProjectFileIdStorage fileIdStorage = myFileIdMapper;
        if(!fileIdStorage.IdToRealProjectMap.TryGetValue(projId, out var projFile)) return;
        ProjectInfo projInfo;
        lock (mySyncForProjects)
        {
          if (!myProjectMap.TryGetValue(projFile, out projInfo))
          {
            return;
          }
        }

        foreach (var userEvent in events)
        {
          SendEvent(userEvent, projFile, projId, projInfo, "after started");
        }

        myOrphanForUserEvents.Remove(projId);
      }
    }

    private string GetProcessAndThreadInfo()
    {
      return $"{Process.GetCurrentProcess().Id} {System.Threading.Thread.CurrentThread.ManagedThreadId}";
    }

    /// <summary>
    /// Logs both mapper tables; called when a finish event has to be parked.
    /// </summary>
    private void DumpIdState()
    {
      var builder = new StringBuilder();
      IProjectFileIdStorage idStorage = myFileIdMapper;
      if (idStorage == null) return;
      builder.AppendLine("Dump begin");
      builder.AppendLine("IdToRealProjectMap");
      foreach (var idMapping in idStorage.IdToRealProjectMap)
      {
        builder.AppendLine($"{idMapping.Key} {idMapping.Value}");
      }
      builder.AppendLine("RealProjectToAllMap");
      foreach (var idMapping in idStorage.RealProjectToAllMap)
      {
        builder.AppendLine($"{idMapping.Key} {string.Join(", ", idMapping.Value)}");
      }
      builder.AppendLine("Dump end");
      myLogger.Verbose(builder.ToString());

    }

    
  }
}
