/*
 * Matches suspicions from live sessions against those this instance has already seen, and records
 * each one in storage. Each session's OnSuspicion is handled while that session stays in the
 * active collection. The first suspicion with a given issue type and stack trace creates an
 * occurrence with no predecessor and a stored issue, is remembered, and fires OnNewIssue. A later
 * match stores a new occurrence linked to the previous one, moves the remembered last occurrence
 * forward and fires OnExistingIssue. Matching looks only at the in-memory dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using DORSANEX.Plugin.Dal.Storage;
using DORSANEX.Plugin.Interfaces;
using DORSANEX.Plugin.Interfaces.Services;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Annotations;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Implementation.SuspicionMatcherService
{
  /// <summary>
  /// Suspicions are equal when their issue types and stack traces match. The hash uses only the
  /// stack trace, so suspicions that differ only in issue type share a hash but stay separate keys.
  /// </summary>
  internal struct SuspicionComparer : IEqualityComparer<Suspicion>
  {
    private static readonly StackTraceComparer ourStackTraceComparer = new StackTraceComparer();

    public bool Equals(Suspicion l, Suspicion r)
    {
      if (l == null && r == null)
        return true;
      if (l == null || r == null)
        return false;

      if (l.IssueType != r.IssueType)
        return false;

      return ourStackTraceComparer.Equals(l.StackTrace, r.StackTrace);
    }

    public int GetHashCode(Suspicion suspicion)
    {
      return suspicion == null ? 0 : ourStackTraceComparer.GetHashCode(suspicion.StackTrace);
    }
  }

  public class SuspicionMatcherService : ISuspicionMatcherService
  {
    [DebuggerDisplay("issueId:{IssueId}, OccurrenceId:{LastOccurrenceId}")]
    private class IssueEntry
    {
      public IssueEntry(IssueId issueId, OccurrenceId lastOccurrenceId)
      {
        IssueId = issueId;
        LastOccurrenceId = lastOccurrenceId;
      }

      public IssueId IssueId { get; }
      public OccurrenceId LastOccurrenceId { get; set; }
    }

    private readonly Lifetime myLifetime;
    private readonly IIssueStorage myIssueStorage;
    private readonly IIssueHistoryStorage myIssueHistoryStorage;
    private readonly Dictionary<Suspicion, IssueEntry> mySuspicions = new Dictionary<Suspicion, IssueEntry>(new SuspicionComparer());

    public ISignal<MatchedIssue> OnExistingIssue { get; } = new Signal<MatchedIssue>("SuspicionMatcherService.OnExistingIssue");

    public ISignal<MatchedIssue> OnNewIssue { get; } = new Signal<MatchedIssue>("SuspicionMatcherService.OnNewIssue");

    /// <summary>
    /// Always reports Ready, because the provider is built from a constant and nothing here changes
    /// it.
    /// </summary>
    public IDataProvider<ProcessingState> SuspicionsMatcherServiceState { get; } = ProcessingState.Ready.AsDataProvider();

    public SuspicionMatcherService(
      Lifetime lifetime,
      [NotNull] IIssueStorage issueStorage,
      [NotNull] IIssueHistoryStorage issueHistoryStorage,
      [NotNull] IReadonlyCollectionEvents<ISession> activeSessions)
    {
      myIssueHistoryStorage = issueHistoryStorage ?? throw new ArgumentNullException(nameof(issueHistoryStorage));
      myLifetime = lifetime;
      myIssueStorage = issueStorage ?? throw new ArgumentNullException(nameof(issueStorage));
      // ForEachItem gives each session its own lifetime, which ends the OnSuspicion subscription
      // when that session leaves the collection or this service's lifetime ends.
      activeSessions.ForEachItem(myLifetime, (sessionAliveLifetime, session) =>
      {
        session.OnSuspicion.Advise(sessionAliveLifetime, (Suspicion suspicion) => HandleSuspicion(suspicion, session.Id));
      });
    }

    private void HandleSuspicion (Suspicion suspicion, SessionId sessionId)
    {
      var occurrence = new Dal.Occurrence(
        suspicion.Id,
        sessionId,
        suspicion.AllocatedTypeName,
        suspicion.MethodNameParts.Id,
        suspicion.TotalAmount);

      if (!mySuspicions.TryGetValue(suspicion, out var issueEntry))
      {
        // OccurrenceId.Empty as the predecessor marks the start of a new issue's occurrence chain.
        var occurrenceId = myIssueHistoryStorage.CreateOccurrence(occurrence, OccurrenceId.Empty);
        var dbIssue = new Dal.Issue(suspicion.IssueType, occurrenceId, suspicion.StackTrace.Id, default(Hash));
        issueEntry = new IssueEntry(myIssueStorage.CreateIssue(dbIssue), occurrenceId);
        // The entry is added only after both storage calls return. If either throws, nothing is
        // remembered, and the next identical suspicion is treated as new again.
        mySuspicions.Add(suspicion, issueEntry);

        var newOccurrence = CreateOccurrence(occurrenceId, suspicion);
        OnNewIssue.Fire(
          new MatchedIssue(
            sessionId,
            issueEntry.IssueId,
            suspicion.IssueType,
            suspicion.StackTrace,
            newOccurrence));
      }
      else
      {
        // Passing the previous last id links the occurrences into a chain. Updating
        // LastOccurrenceId before firing means handlers already see the new link.
        var newOccurrenceId = myIssueHistoryStorage.CreateOccurrence(occurrence, issueEntry.LastOccurrenceId);
        issueEntry.LastOccurrenceId = newOccurrenceId;
        var newOccurrence = CreateOccurrence(newOccurrenceId, suspicion);
        OnExistingIssue.Fire(
          new MatchedIssue(
            sessionId,
            issueEntry.IssueId,
            suspicion.IssueType,
            suspicion.StackTrace,
            newOccurrence));
      }
    }

    /// <summary>
    /// Builds the model occurrence sent to subscribers. Unlike the stored occurrence, it carries
    /// the storage id and the full method name parts rather than the suspicion and session ids.
    /// </summary>
    private static Occurrence CreateOccurrence(OccurrenceId occurrenceId, Suspicion suspicion)
    {
      var newOccurrence = new Occurrence(
        occurrenceId,
        suspicion.AllocatedTypeName,
        suspicion.MethodNameParts,
        suspicion.TotalAmount);

      return newOccurrence;
    }
  }
}
