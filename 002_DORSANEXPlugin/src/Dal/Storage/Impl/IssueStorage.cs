/*
 * An in-memory issue store. Each created issue gets the next id from a generator and goes into a
 * dictionary; updates replace the stored struct.
 */
using System.Collections.Generic;
using DORSANEX.Plugin.Model.Id;

namespace DORSANEX.Plugin.Dal.Storage.Impl
{
  public class IssueStorage : IIssueStorage
  {
    private readonly Dictionary<IssueId, Issue> myIssueStorage = new Dictionary<IssueId, Issue>();
    private readonly IEnumerator<IssueId> myIssueIdGenerator = IdGenerator.GetIssueIdGenerator().GetEnumerator();

    public IssueId CreateIssue(Issue issue)
    {
      myIssueIdGenerator.MoveNext();
      var issueId = myIssueIdGenerator.Current;
      myIssueStorage[issueId] = issue;
      return issueId;
    }

    public void UpdateIssue(IssueId issueId, OccurrenceId newOccurrenceId, StackTraceId stacktraceId)
    {
      // This throws KeyNotFoundException for an unknown id. Because Issue is a struct with
      // read-only properties, the entry is rebuilt and reassigned rather than changed in place.
      var issue = myIssueStorage[issueId];
      myIssueStorage[issueId] = new Issue(issue.Type, newOccurrenceId, stacktraceId, issue.Hash);
    }

    public ICollection<Issue> GetIssues()
    {
      // This returns the dictionary's live values view, so later creates and updates show up
      // through it.
      return myIssueStorage.Values;
    }
  }
}
