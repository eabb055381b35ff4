/*
 * Takes matched issues and session-finished notifications, and exposes the resulting actual issues
 * as an observable read-only collection.
 */
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using JetBrains.DataFlow;

namespace DORSANEX.Plugin.Implementation.ActualIssuesService
{
  public interface IMerger
  {
    IReadonlyCollectionEvents<Issue> ActualIssues { get; }
    
    void AddIssue(MatchedIssue matchedIssue);
    void OnSessionFinished(SessionId sessionId);
  }
}
