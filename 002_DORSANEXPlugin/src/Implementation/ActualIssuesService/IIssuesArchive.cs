/*
 * Holds matched issues that can be added, or removed by id, and signals an issue id when that
 * issue is outdated.
 */
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using JetBrains.DataFlow;

namespace DORSANEX.Plugin.Implementation.ActualIssuesService
{
  public interface IIssuesArchive
  {
    ISignal<IssueId> OnIssueOutdated { get; }
    
    void AddIssue(MatchedIssue matchedIssue);
    void RemoveIssue(IssueId issueId);
  }
}
