/*
 * Collects MSBuild event infos from producer threads, works through them on one consumer loop,
 * sends user-facing events live, and hands a tracked project its collected events once all of its
 * instances have finished. AddEvent queues an item and signals. ProceedArgs drains the queue and
 * passes each item to ProcessEventArgs, which keeps per-instance lists, feeds started and finished
 * events to ProjectFileIdMapper and sends user events through SendEvent. Events that arrive before
 * their instance id can be tied to a project file are parked as orphans and retried after each
 * accepted started event. A project must be registered with AddProjectForListening before its
 * finish, because finish events for unregistered files are skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using JetBrains.Platform.MsBuild.TaskCommon.Build.BuildEvents;
using JetBrains.Platform.MsBuild.TaskCommon.Build.Impl;
using JetBrains.Platform.MsBuildModel;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Util;
using ProjectStartedEventArgs = Microsoft.Build.Framework.ProjectStartedEventArgs;
using ProjectFinishedEventArgs = Microsoft.Build.Framework.ProjectFinishedEventArgs;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build
{
  public class BuildEventStorage
  {
    /// <summary>
    /// Guards myAllArgs between AddEvent callers and the drain in ProceedArgs.
    /// </summary>
    private readonly object mySyncObjectForNewEvents = new object();
    /// <summary>
    /// Guards myProjectEvents and myProjectMap, which AddProjectForListening can change while the
    /// consumer loop reads them; mapper calls that read myProjectEvents also run under it.
    /// </summary>
    private readonly object mySyncForProjects = new object();

    /// <summary>
    /// Infos per MSBuild project instance id, held until the owning tracked project finishes and
    /// they are moved into its Args. Only ProcessEventArgs and its helpers touch this field and the
    /// orphan collections, and they take no lock for them.
    /// </summary>
    private readonly Dictionary<int, List<IBuildEventArgsInfo>> myArgsPerProjects =
      new Dictionary<int, List<IBuildEventArgsInfo>>();

    /// <summary>
    /// Registered projects by full path, compared case-insensitively; an entry is removed when
    /// every instance of that project has finished.
    /// </summary>
    private readonly Dictionary<string, ProjectWithEvents> myProjectEvents =
      new Dictionary<string, ProjectWithEvents>(StringComparer.OrdinalIgnoreCase);

    private readonly Queue<IBuildEventArgsInfo> myAllArgs =
      new Queue<IBuildEventArgsInfo>();

    /// <summary>
    /// Auto-reset, so several Set calls before one WaitOne can collapse into a single wake.
    /// ProceedArgs therefore drains the whole queue on each wake rather than taking one item.
    /// </summary>
    private readonly AutoResetEvent myNewArgsReceivedEvent = new AutoResetEvent(false);
    private readonly ILogger myLogger;

    /// <summary>
    /// Started events whose parent instance id the mapper did not know yet; they are retried after
    /// each accepted started event.
    /// </summary>
    private readonly List<ProjectStartedEventArgs> myOrphanStartedEvents = new List<ProjectStartedEventArgs>();

    /// <summary>
    /// Finished events for instance ids the mapper had not seen started yet.
    /// </summary>
    private readonly List<ProjectFinishedEventArgs> myOrphanFinishedEvents = new List<ProjectFinishedEventArgs>();

    /// <summary>
    /// User-facing events by instance id, kept while the id is unmapped or its project is not yet
    /// in myProjectMap.
    /// </summary>
    private readonly Dictionary<int, List<IBuildEventArgsInfoForUser>> myOrphanForUserEvents =
      new Dictionary<int, List<IBuildEventArgsInfoForUser>>();

    private readonly ProjectFileIdMapper myFileIdMapper;
    private readonly ISource<RdOutputEventForProject> myRealtimeOutputEvents;
    private readonly ISource<RdBuildEventForProject> myRealtimeEvents;

    /// <summary>
    /// Request id and file per registered full path, used to tag realtime events; it uses the
    /// default case-sensitive comparer and entries are never removed.
    /// </summary>
    private readonly Dictionary<string, ProjectInfo> myProjectMap = new Dictionary<string, ProjectInfo>();

    public BuildEventStorage(ILogger logger, ISource<RdOutputEventForProject> realtimeOutputEvents, ISource<RdBuildEventForProject> realtimeEvents)
    {
      myLogger = logger;
      myRealtimeOutputEvents = realtimeOutputEvents;
      myRealtimeEvents = realtimeEvents;
      myFileIdMapper = new ProjectFileIdMapper(logger);
    }

    public void AddProjectForListening(ProjectWithEvents projectWithEvent)
    {
      lock (mySyncForProjects)
      {
        myLogger.Verbose("AddProjectForListening: {0}", projectWithEvent.ProjectFile);
        var projectFile = projectWithEvent.ProjectFile.FullPath;
        myProjectEvents[projectFile] = projectWithEvent;
        myProjectMap[projectFile] = new ProjectInfo(projectWithEvent.RequestId, projectWithEvent.ProjectFile);
      }
    }

    public void AddEvent(IBuildEventArgsInfo argsInfo)
    {
      lock (mySyncObjectForNewEvents)
      {
        myAllArgs.Enqueue(argsInfo);
        myNewArgsReceivedEvent.Set();
      }
    }

    /// <summary>
    /// Runs forever on the calling thread. The queue is copied and cleared under the lock so that
    /// processing, which fires events and logs, happens outside it and AddEvent is not blocked.
    /// </summary>
    public void ProceedArgs()
    {
      while (true)
      {
        myNewArgsReceivedEvent.WaitOne();

        List<IBuildEventArgsInfo> argsList;
        lock (mySyncObjectForNewEvents)
        {
          argsList = myAllArgs.ToList();
          myAllArgs.Clear();
        }
        
        foreach (var argsInfo in argsList)
          ProcessEventArgs(argsInfo);
      }
    }

    /// <summary>
    /// Runs in this order: record the info under its instance id, update mapper state for started
    /// or finished events, then route a user event. A started event for id 7 therefore maps id 7
    /// before any user event carried by that same info is looked up.
    /// </summary>
    private void ProcessEventArgs(IBuildEventArgsInfo argsInfo)
    {
      myLogger.Verbose("ProcessEventArgs {0}: {1}", GetProcessAndThreadInfo(), argsInfo);

      var projId = argsInfo.ProjectInstanceId;
      if (!myArgsPerProjects.TryGetValue(projId, out var eventArgsForProject))
      {
        eventArgsForProject = new List<IBuildEventArgsInfo>();
        myArgsPerProjects[projId] = eventArgsForProject;
      }

      // Message-for-user infos are only sent live and are not part of the list handed back at
      // finish.
      if (!(argsInfo is IBuildEventArgsInfoMessageForUser))
        eventArgsForProject.Add(argsInfo);

      var argsWithMsBuildEvent = argsInfo as IBuildEventArgsInfoWithMsBuildEvent;
      if (argsWithMsBuildEvent == null)
        return;

      argsWithMsBuildEvent
        .BuildEventArgs
        .Switch<ProjectStartedEventArgs>(ProcessProjectStartedEventArgs)
        .Switch<ProjectFinishedEventArgs>(finishedArgs =>
        {
          // A finish whose instance id was never accepted as started cannot be matched to a
          // project file yet, so it waits among the orphans.
          if (!TryAddProjectFinishedEventArgs(finishedArgs))
          {
            myLogger.Verbose("Finished orphans added. {0} {1}", projId, finishedArgs.ProjectFile);
            myOrphanFinishedEvents.Add(finishedArgs);
            DumpIdState();
            return;
          }

          ProcessProjectFinishedEventArgs(finishedArgs);
          // After the finish, any user events parked for this id are sent if its project is now
          // registered.
          ProcessOrphanUserEvents(projId);
        });

      // Sends live only when the id maps to a real project file and that file is registered;
      // otherwise the event is parked by id.
      if (argsInfo is IBuildEventArgsInfoForUser argsForUser
          && myFileIdMapper is IProjectFileIdStorage mapper
          && mapper.IdToRealProjectMap.TryGetValue(projId, out var projFile))
      {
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
      else
      {
        if (argsInfo is IBuildEventArgsInfoForUser argsForUser2)
          AddEventToOrphans(projId, argsForUser2);
      }
    }

    /// <summary>
    /// Prefers a structured build event from BuildDataProcessor. When that gives null, the raw
    /// message text is sent as a plain output message. Both are tagged with the registered
    /// project's Id.
    /// </summary>
    private void SendEvent(IBuildEventArgsInfoForUser argsForUser, string projFile, int projId, ProjectInfo projInfo, string logMessageInfo)
    {
      var buildEvent = BuildDataProcessor.TryGetBuildEvent(argsForUser.BuildEventArgs, projFile);
      if (buildEvent != null)
      {
        myLogger.Info("REALTIME event {0} {1} {2}", logMessageInfo, projId, buildEvent);
        myRealtimeEvents.Fire(new RdBuildEventForProject(projInfo.Id, buildEvent));
      }
      else
      {
        myLogger.Info("REALTIME message {0} {1} {2}", logMessageInfo, projId, argsForUser);
        var buildEventOutput = new RdBuildOutputEvent(RdOutputEventType.Message, argsForUser.BuildEventArgs.Message);
        myRealtimeOutputEvents.Fire(new RdOutputEventForProject(projInfo.Id, buildEventOutput));
      }
    }

    private void AddEventToOrphans(int projId, IBuildEventArgsInfoForUser argsForUser)
    {
      if (!myOrphanForUserEvents.TryGetValue(projId, out var orphanUserEvents))
      {
        orphanUserEvents = new List<IBuildEventArgsInfoForUser>();
        myOrphanForUserEvents[projId] = orphanUserEvents;
      }

      orphanUserEvents.Add(argsForUser);
    }

    /// <summary>
    /// An accepted start can unblock parked starts whose parent is this instance, parked finishes,
    /// and user events for this id, so all three are retried.
    /// </summary>
    private void ProcessProjectStartedEventArgs(Microsoft.Build.Framework.ProjectStartedEventArgs projectStartedEventArgs)
    {
      var res = TryAddProjectStartedEventArgs(projectStartedEventArgs);
      if (res)
      {
        ProcessOrphanEvents();
        ProcessOrphanUserEvents(projectStartedEventArgs.BuildEventContext.ProjectInstanceId);
      }
      else
      {
        myOrphanStartedEvents.Add(projectStartedEventArgs);
      }
    }

    /// <summary>
    /// A parent id of 0 means no parent: a missing parent context or a non-positive parent instance
    /// id is treated as a root build of projectFile.
    /// </summary>
    private bool TryAddProjectStartedEventArgs(Microsoft.Build.Framework.ProjectStartedEventArgs projectStartedEventArgs)
    {
      var id = projectStartedEventArgs.BuildEventContext.ProjectInstanceId;
      var projectFile = projectStartedEventArgs.ProjectFile;
      myLogger.Verbose("Project started: {0}", projectFile);
      lock (mySyncForProjects)
      {
        if (myProjectEvents.ContainsKey(projectFile))
          myLogger.Verbose("Project started Contains: {0}", projectFile);
      }

      var parentId = 0;
      var parentContext = projectStartedEventArgs.ParentProjectBuildEventContext;
      if (parentContext != null && parentContext.ProjectInstanceId > 0)
        parentId = parentContext.ProjectInstanceId;

      bool addRes;
      lock (mySyncForProjects)
      {
        // The mapper reads myProjectEvents to preset records of untracked files as finished, so
        // the call holds the project lock.
        addRes = myFileIdMapper.TryProcessProjectStartedEvent(projectFile, id, parentId, myProjectEvents);
      }
      if(!addRes)
        myLogger.Verbose("Started orphans added.  {0} {1} {2}", id, parentId, projectFile);

      return addRes;
    }

    /// <summary>
    /// Only registered projects are handled. The instance's record is marked finished, and nothing
    /// further happens while any sibling record is unfinished. Example: A starts as id 1 and again
    /// as id 5 with parent 1, both tracked; the finish of 1 returns early, and the finish of 5
    /// merges the lists of ids 1 and 5 into A's Args, unregisters A and sets its WaitHandle.
    /// </summary>
    private void ProcessProjectFinishedEventArgs(Microsoft.Build.Framework.ProjectFinishedEventArgs projectFinishedEventArgs)
    {
      myLogger.Verbose("Project finished: {0}", projectFinishedEventArgs.ProjectFile);

      var projFile = projectFinishedEventArgs.ProjectFile;

      ProjectWithEvents projEvents;
      lock (mySyncForProjects)
      {
        if (!myProjectEvents.TryGetValue(projFile, out projEvents))
          return;

        var projFileWrapper = projEvents.ProjectFile;
        var projectRecords = myFileIdMapper.GetProjectRecords(projFileWrapper.FullPath);
        var projectStateRecord = projectRecords.FirstOrDefault(r => r.Id == projectFinishedEventArgs.BuildEventContext.ProjectInstanceId);
        if (projectStateRecord == null)
          throw new InvalidOperationException($"Receive finish event for invalid project: {projFileWrapper}");
        if (projectStateRecord.Finished)
          throw new InvalidOperationException($"Receive finish event for already finished project: {projFileWrapper}");
        projectStateRecord.Finished = true;

        if (projectRecords.Any((x => !x.Finished)))
          return;

        myLogger.Verbose("Project finished Contains: {0}. Connected ids: {1}",
          projectFinishedEventArgs.ProjectFile,
          string.Join(", ", projectRecords));

        // Lists of every instance id mapped to this project are merged and removed, so each list
        // is handed out once.
        var resArgsList = new List<IBuildEventArgsInfo>();
        foreach (var id in projectRecords)
        {
          if(myArgsPerProjects.TryGetValue(id.Id, out var argsList))
          {
            resArgsList.AddRange(argsList);
            myArgsPerProjects.Remove(id.Id);
          }
        }
          
        projEvents.Args.AddRange(resArgsList);
        myProjectEvents.Remove(projFile);

        projEvents.WaitHandle.Set();
      }
    }

    /// <summary>
    /// Succeeds only when the instance id was mapped by an earlier accepted started event; mapper
    /// state is not changed.
    /// </summary>
    private bool TryAddProjectFinishedEventArgs(Microsoft.Build.Framework.ProjectFinishedEventArgs projectFinishedEventArgs)
    {
      var id = projectFinishedEventArgs.BuildEventContext.ProjectInstanceId;
      var result = myFileIdMapper.TryProcessProjectFinishedEvent(id);
      return result;
    }

    /// <summary>
    /// Starts are retried first, because a finish is accepted only for an id that a start has
    /// already mapped.
    /// </summary>
    private void ProcessOrphanEvents()
    {
      ProcessOrphanStartedEvents();
      ProcessOrphanFinishedEvents();
    }

    /// <summary>
    /// Successes are collected and removed after the loop, since removing from a list during
    /// foreach throws. The method recurses while any start succeeds, because a newly mapped id may
    /// be the parent of a start that failed earlier in the same pass. The list shrinks on each
    /// recursion, so it ends.
    /// </summary>
    private void ProcessOrphanStartedEvents()
    {
      var removeList = new List<ProjectStartedEventArgs>();
      foreach (var projectStartedEventArgs in myOrphanStartedEvents)
      {
        var res = TryAddProjectStartedEventArgs(projectStartedEventArgs);
        if (res)
        {
          myLogger.Verbose("Started orphans removed. {0} {1}", projectStartedEventArgs.ProjectFile, projectStartedEventArgs.BuildEventContext.ProjectInstanceId);
          removeList.Add(projectStartedEventArgs);
        }
      }

      if (removeList.Any())
      {
        foreach (var eventArgse in removeList)
          myOrphanStartedEvents.Remove(eventArgse);

        ProcessOrphanStartedEvents();
      }
    }

    /// <summary>
    /// Makes a single pass: each accepted finish is processed at once and dropped from the orphans;
    /// the rest stay for a later start.
    /// </summary>
    private void ProcessOrphanFinishedEvents()
    {
      var removeList = new List<ProjectFinishedEventArgs>();
      foreach (var projectStartedEventArgs in myOrphanFinishedEvents)
      {
        var res = TryAddProjectFinishedEventArgs(projectStartedEventArgs);
        if (res)
        {
          myLogger.Verbose("Finished orphans removed. {0} {1}", projectStartedEventArgs.ProjectFile, projectStartedEventArgs.BuildEventContext.ProjectInstanceId);
          removeList.Add(projectStartedEventArgs);
          ProcessProjectFinishedEventArgs(projectStartedEventArgs);
        }
      }

      foreach (var eventArgse in removeList)
        myOrphanFinishedEvents.Remove(eventArgse);
    }

    /// <summary>
    /// Parked events are kept when the id is unmapped or the project is unregistered. Otherwise
    /// they are sent in arrival order and the entry is dropped.
    /// </summary>
    private void ProcessOrphanUserEvents(int projId)
    {
      if (myOrphanForUserEvents.TryGetValue(projId, out var orphanForUserEvents)
          && myFileIdMapper is IProjectFileIdStorage mapper
          && mapper.IdToRealProjectMap.TryGetValue(projId, out var projFile))
      {
        ProjectInfo projInfo;
        lock (mySyncForProjects)
        {
          if (!myProjectMap.TryGetValue(projFile, out projInfo))
            return;
        }

        foreach (var argsForUser in orphanForUserEvents)
          SendEvent(argsForUser, projFile, projId, projInfo, "after started");

        myOrphanForUserEvents.Remove(projId);
      }
    }

    private string GetProcessAndThreadInfo() =>
      $"{Process.GetCurrentProcess().Id} {Thread.CurrentThread.ManagedThreadId}";

    /// <summary>
    /// Logs both mapper tables when a started or finished event could not be matched.
    /// </summary>
    private void DumpIdState()
    {
      var stringBuilder = new StringBuilder();
      if (!(myFileIdMapper is IProjectFileIdStorage mapper))
        return;

      stringBuilder.AppendLine("Dump begin");
      stringBuilder.AppendLine("IdToRealProjectMap");
      foreach (var pair in mapper.IdToRealProjectMap)
        stringBuilder.AppendLine("{0} {1}", pair.Key, pair.Value);

      stringBuilder.AppendLine("RealProjectToAllMap");
      foreach (var pair in mapper.RealProjectToAllMap)
        stringBuilder.AppendLine("{0} {1}", pair.Key, string.Join(", ", pair.Value));

      stringBuilder.AppendLine("Dump end");
      myLogger.Verbose(stringBuilder.ToString());
    }
  }
}
