/*
 * Implements the issue history service without any stored history. GetIssueHistory returns a new
 * empty array for every issue id it is given.
 */
using System.Collections.Generic;
using DORSANEX.Plugin.Interfaces.Services;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;

namespace DORSANEX.Plugin.Implementation
{
  public class IssueHistoryService : IIssueHistoryService
  {
    public ICollection<Suspicion> GetIssueHistory(IssueId issueId)
    {
      return new Suspicion[0];
    }

    public Suspicion GetLatestSuspicion(IssueId issueId)
    {
      throw new System.NotImplementedException();
    }
  }
}
