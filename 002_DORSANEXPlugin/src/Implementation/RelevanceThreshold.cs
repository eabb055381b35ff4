/*
 * Exposes a fixed issue limit of 1000 and the allocation thresholds per issue type held in
 * ThresholdSettings.Sink. Readers can take the current dictionary from
 * GetAllocationTotalAmountThresholds or subscribe to the Sink's provider.
 */
using System.Collections.Generic;
using DORSANEX.Plugin.Interfaces;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Presentation;
using DORSANEX.Plugin.SolutionComponents;
using JetBrains.Application.Threading;
using JetBrains.Common.Util.DataPipes;

namespace DORSANEX.Plugin.Implementation
{
  public class RelevanceThreshold : IInspectingRelevanceThreshold, IPresentingRelevanceThreshold
  {
    public int IssuesCount { get; } = 1000;
    private readonly ThresholdSettings mySettings;

    public RelevanceThreshold(ThresholdSettings settings)
    {
      mySettings = settings;
    }

    public IReadOnlyDictionary<IssueType, long> GetAllocationTotalAmountThresholds()
    {
      return mySettings.Sink.Value;
    }

    public IDataProvider<IReadOnlyDictionary<IssueType, long>> AllocationTotalAmountThresholds => mySettings.Sink.Provider;
  }
}
