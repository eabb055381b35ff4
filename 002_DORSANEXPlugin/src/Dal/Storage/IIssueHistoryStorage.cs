/*
 * Stores session infos and issue occurrences. Each occurrence is created with the id of a previous
 * one, and GetIssueHistory takes the last occurrence id.
 */
using DORSANEX.Plugin.Model.Id;

namespace DORSANEX.Plugin.Dal.Storage
{
  public interface IIssueHistoryStorage
  {
    SessionId CreateSessionInfo(SessionInfo sessionInfo);
    SessionInfo GetSessionInfo(SessionId sessionId);
    OccurrenceId CreateOccurrence(Occurrence occurrence, OccurrenceId previousOccurrenceId);
    Occurrence GetOccurrence(OccurrenceId lastOccurrenceId);
    Occurrence[] GetIssueHistory(OccurrenceId lastOccurrenceId);
  }
}
