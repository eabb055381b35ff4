/*
 * Gathers matched issues into a Merger and exposes the merged list and a processing state. New and
 * existing issue events from the suspicion matcher take the same path into Merger.AddIssue. That
 * path shares one lock with the per-session handling run for every active session. State is
 * derived from a session counter and delivered on the main thread.
 */
using System.Linq;
using DORSANEX.Plugin.Implementation.Core;
using DORSANEX.Plugin.Interfaces;
using DORSANEX.Plugin.Interfaces.Services;
using DORSANEX.Plugin.Metadata;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Annotations;
using JetBrains.DataFlow;
using JetBrains.Util;
using JetBrains.Util.Logging;
using JetBrains.Common.Util;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation.ActualIssuesService
{
  public partial class ActualIssuesService
  {
    private static readonly ILogger ourLogger = Logger.GetLogger<ActualIssuesService>();


    private readonly Lifetime myLifetime;

    private readonly IMerger   myMerger;
    private readonly IOutdater myOutdater;

    /// <summary>
    /// The three callbacks below hold this lock, so merger updates and session handling never run
    /// concurrently with each other.
    /// </summary>
    private readonly object myLock = new object();

    /// <summary>
    /// Starts at zero, so State begins as Ready until the counter is raised.
    /// </summary>
    private readonly IDataController<int> mySessionsCountDataController =
      0.AsDataController();

    public ActualIssuesService(Lifetime lifetime, [NotNull] ISuspicionMatcherService suspicionMatcherService,
      [NotNull] IIssueHistoryService issueHistoryService, [NotNull] IReadonlyCollectionEvents<ISession> activeSessions)
    {
      myLifetime = lifetime;

      // One archive instance plays two roles: it is the outdater kept here, and it is the archive
      // the merger hands finished issues to and hears outdating from.
      var issuesArchive = new IssuesArchive();
      myOutdater = issuesArchive;
      myMerger   = new Merger(lifetime, issuesArchive);
      // Taken straight from the merger, so consumers see the merger's own list rather than a copy.
      ActualIssues = myMerger.ActualIssues;

      suspicionMatcherService.OnNewIssue.Advise(lifetime, issue =>
      {
        lock (myLock)
        {
          ourLogger.Trace("OnNewIssue {0} from session {1}", issue.IssueId, issue.SessionId);
          myMerger.AddIssue(issue);
        }
      });
      suspicionMatcherService.OnExistingIssue.Advise(lifetime, issue =>
      {
        lock (myLock)
        {
          ourLogger.Trace("OnExistingIssue {0} from session {1}", issue.IssueId, issue.SessionId);
          myMerger.AddIssue(issue);
        }
      });

      // Each session is handled with its own lifetime, which ends when the session leaves the
      // active collection.
      activeSessions.ForEachItem(myLifetime, (sessionAliveLifetime, session) =>
      {
        lock (myLock)
        {
          ourLogger.Trace("OnNewSession {0}", session.Id);
          OnNewSession(sessionAliveLifetime, session);
        }
      });

      // Maps the counter to a state: a count of 2 gives Processing and 0 gives Ready.
      State = mySessionsCountDataController
        .Transform(f => f > 0 ? ProcessingState.Processing : ProcessingState.Ready)
        .SwitchToMainThread();
    }

    public IReadonlyCollectionEvents<Issue> ActualIssues { get; }

    public IDataProvider<ProcessingState> State { get; }
  }
}
