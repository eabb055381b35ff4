/*
 * Supplies an issue count, plus total allocation amount thresholds keyed by issue type.
 */
using System.Collections.Generic;
using DORSANEX.Plugin.Model;

namespace DORSANEX.Plugin.Interfaces
{
  public interface IInspectingRelevanceThreshold
  {
    int IssuesCount { get; }
    IReadOnlyDictionary<IssueType, long> GetAllocationTotalAmountThresholds();
  }
}
