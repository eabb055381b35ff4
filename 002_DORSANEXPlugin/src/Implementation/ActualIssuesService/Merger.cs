/*
 * Merges issue reports from many sessions so that each IssueId has one current Issue, taken from
 * the highest session id that reported it. The dictionary and the published list are kept in step:
 * each dictionary entry has exactly one Issue in the list. When a session finishes, its issues are
 * handed to the archive and flagged. When the archive later reports one as outdated, it is dropped
 * from both structures. A newer session's report replaces the stored Issue and first pulls a
 * flagged entry back out of the archive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Annotations;
using JetBrains.Collections;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Logging;
using JetBrains.Common.Util;

namespace DORSANEX.Plugin.Implementation.ActualIssuesService
{
  public class Merger : IMerger
  {
    private static readonly ILogger ourLogger = Logger.GetLogger<Merger>();

    private readonly IIssuesArchive myIssuesArchive;

    private readonly ListEvents<Issue> myActualIssues;

    /// <summary>
    /// Keyed by IssueId; the value records which session last supplied the issue and whether it is
    /// waiting in the archive.
    /// </summary>
    private readonly Dictionary<IssueId, MergedIssue> myIssues =
      new Dictionary<IssueId, MergedIssue>();


    public Merger(Lifetime lifetime, [NotNull] IIssuesArchive issuesArchive)
    {
      myIssuesArchive = issuesArchive ?? throw new ArgumentNullException(nameof(issuesArchive));
      myActualIssues  = new ListEvents<Issue>(lifetime, $"{nameof(Merger)}.{nameof(myActualIssues)}");
      issuesArchive
        .OnIssueOutdated
        .Advise(lifetime, OnIssueOutdated);
    }


    /// <summary>
    /// Accepts only ids that are known and flagged as archived; anything else throws
    /// ApplicationException, since it would mean the archive and this dictionary disagree.
    /// </summary>
    private void OnIssueOutdated(IssueId issueId)
    {
      ourLogger.Trace("On issue outdated {0}", issueId);
      if (!myIssues.TryGetValue(issueId, out var issue))
        throw new ApplicationException($"unknown issue:{issueId} outdated");
      if (!issue.InOutdatingCache)
        throw new ApplicationException($"Active issue:{issueId} outdated");
      myIssues.Remove(issue.Issue.IssueId);
      myActualIssues.Remove(issue.Issue);
    }

    public void AddIssue(MatchedIssue matchedIssue)
    {
      if (!myIssues.TryGetValue(matchedIssue.IssueId, out var issue))
      {
        ourLogger.Trace("On new active issue {0} from session {1}", matchedIssue.IssueId, matchedIssue.SessionId);
        var newIssue = new Issue(matchedIssue.IssueId, matchedIssue.Type, matchedIssue.Occurrence, matchedIssue.StackTrace);
        myIssues.Add(matchedIssue.IssueId, new MergedIssue
        {
          SessionId         = matchedIssue.SessionId,
          Issue             = newIssue,
          InOutdatingCache = false
        });
        myActualIssues.Add(newIssue);
        return;
      }
      // Only a strictly newer session replaces the entry. If the stored session is 3, a report
      // from 5 replaces it, while reports from 3 or 2 are only logged and ignored.
      if (issue.SessionId < matchedIssue.SessionId)
      {
        ourLogger.Trace("update issue {0}", matchedIssue.IssueId);
        if (issue.InOutdatingCache)
        {
          ourLogger.Trace("issue is archived, remove {0} from session {1}", matchedIssue.IssueId,
                          matchedIssue.SessionId);
          // The issue is live again under the newer session, so its pending archive entry is
          // withdrawn to stop it being outdated later.
          myIssuesArchive.RemoveIssue(issue.Issue.IssueId);
        }
        issue.SessionId = matchedIssue.SessionId;
        issue.Issue     = new Issue(matchedIssue.IssueId, matchedIssue.Type, matchedIssue.Occurrence,
                                    matchedIssue.StackTrace);
        // A new Issue instance replaces the old one, so the old one is removed by id before the
        // new one is added.
        myActualIssues.RemoveAll(i => i.IssueId == matchedIssue.IssueId);
        myActualIssues.Add(issue.Issue);
      }
      else
        ourLogger.Trace("ignore issue update {0} from session {1}", matchedIssue.IssueId, matchedIssue.SessionId);
    }

    public void OnSessionFinished(SessionId sessionId)
    {
      // Only fields of the entries are changed, not the dictionary itself, so iterating the
      // filtered view is not disturbed. A session with no issues does nothing.
      foreach (var (key, value) in myIssues.Where(issue => issue.Value.SessionId == sessionId))
      {
        ourLogger.Trace("Archive issue {0} from session {1}", key, sessionId);
        myIssuesArchive.AddIssue(new MatchedIssue(sessionId, value.Issue));
        value.InOutdatingCache = true;
      }
    }

    public IReadonlyCollectionEvents<Issue> ActualIssues
    {
      get { return myActualIssues; }
    }


    /// <summary>
    /// A mutable class, so the updates above change the stored entry in place without reinserting
    /// it.
    /// </summary>
    private class MergedIssue
    {
      public SessionId SessionId;
      public Issue     Issue;
      public bool      InOutdatingCache;
    }
  }
}
