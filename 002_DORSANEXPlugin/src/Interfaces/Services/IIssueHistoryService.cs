/*
 * Returns either all suspicions recorded for an issue id or only the latest one.
 */
using System.Collections.Generic;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;

namespace DORSANEX.Plugin.Interfaces.Services
{
  public interface IIssueHistoryService
  {
    ICollection<Suspicion> GetIssueHistory(IssueId issueId);
    Suspicion GetLatestSuspicion(IssueId issueId);
  }
}
