/*
 * Provides allocation total thresholds keyed by issue type, held in a data provider whose
 * dictionary value can change.
 */
using System.Collections.Generic;
using DORSANEX.Plugin.Model;
using JetBrains.Common.Util.DataPipes;

namespace DORSANEX.Plugin.Presentation
{
  public interface IPresentingRelevanceThreshold
  {
    IDataProvider<IReadOnlyDictionary<IssueType, long>> AllocationTotalAmountThresholds { get; }  
  }
}
