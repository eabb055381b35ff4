/*
 * Keeps session records and chains of occurrences in memory. Sessions go into list-backed storage,
 * where each id maps to an index through its int value. Each occurrence chain is keyed only by the
 * id of its newest occurrence. CreateOccurrence draws a fresh id, moves the chain from the
 * previous id to that new id and appends the occurrence. Lookups must therefore use the newest id
 * of a chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Util;

namespace DORSANEX.Plugin.Dal.Storage.Impl
{
  public class IssueHistoryStorage : IIssueHistoryStorage
  {
    private readonly ListElementStorage<SessionInfo, SessionId> mySessionInfoStorage = new ListElementStorage<SessionInfo, SessionId>
    (
      id => (int) id,
      index => new SessionId(index)
    );

    private readonly Dictionary<OccurrenceId, List<Tuple<OccurrenceId, Occurrence>>> myOccurrences
      = new Dictionary<OccurrenceId, List<Tuple<OccurrenceId, Occurrence>>>();

    private readonly IEnumerator<OccurrenceId> myOccurrenceIdGenerator = IdGenerator.GetOccurrenceIdGenerator().GetEnumerator();

    public SessionId CreateSessionInfo(SessionInfo session)
    {
      return mySessionInfoStorage.CreateElement(session);
    }

    public SessionInfo GetSessionInfo(SessionId sessionId)
    {
      return mySessionInfoStorage.GetElement(sessionId);
    }

    public OccurrenceId CreateOccurrence(Occurrence occurrence, OccurrenceId previousOccurrenceId)
    {
      // The id is drawn before the previous id is checked, so a call that throws still uses up an
      // id.
      myOccurrenceIdGenerator.MoveNext();
      var nextOccurrenceId = myOccurrenceIdGenerator.Current;
      List<Tuple<OccurrenceId, Occurrence>> accumulatedOccurrences;
      // Example: create A with Empty and get id1 with chain [A]; create B with id1 and the chain
      // moves to id2 as [A,B]. After that, looking up id1 throws KeyNotFoundException.
      if (!myOccurrences.TryGetValue(previousOccurrenceId, out accumulatedOccurrences))
      {
        // A non-empty previous id that is not a current chain key (unknown, or already superseded)
        // breaks the chain invariant and is rejected.
        if (previousOccurrenceId != OccurrenceId.Empty)
        {
          throw new ApplicationException("Inconsistent IssueHistoryStorage");
        }
        accumulatedOccurrences = new List<Tuple<OccurrenceId, Occurrence>>();
      }
      else
      {
        myOccurrences.Remove(previousOccurrenceId);
      }
      accumulatedOccurrences.Add(new Tuple<OccurrenceId, Occurrence> (nextOccurrenceId, occurrence));
      myOccurrences.Add(nextOccurrenceId, accumulatedOccurrences);
      return nextOccurrenceId;
    }

    public Occurrence GetOccurrence(OccurrenceId lastOccurrenceId)
    {
      var accumulatedOccurrences = myOccurrences[lastOccurrenceId];
      // The chain is keyed by its newest id, so the last occurrence is the one matching the given id.
      return accumulatedOccurrences.Last().Item2;
    }

    public Occurrence[] GetIssueHistory(OccurrenceId lastOccurrenceId)
    {
      var accumulatedOccurrences = myOccurrences[lastOccurrenceId];
      return accumulatedOccurrences.Select(f => f.Item2).ToArray();
    }
  }
}
