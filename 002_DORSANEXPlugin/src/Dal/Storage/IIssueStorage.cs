/*
 * Creates issues, returns them all, and updates an existing issue with a new occurrence id and
 * stack trace id.
 */
using System.Collections.Generic;
using DORSANEX.Plugin.Model.Id;

namespace DORSANEX.Plugin.Dal.Storage
{
  public interface IIssueStorage
  {
    IssueId CreateIssue(Issue issue);
    void UpdateIssue(IssueId issueId, OccurrenceId newOccurrenceId, StackTraceId stacktraceId);
    
    ICollection<Issue> GetIssues();
  }
}
