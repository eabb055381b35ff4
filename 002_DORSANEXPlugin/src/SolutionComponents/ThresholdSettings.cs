using System;
using System.Collections.Generic;
using System.Linq;
using DORSANEX.Plugin.Model;
using JetBrains.Common.Util.DataPipes;
using JetBrains.ProjectModel;

namespace DORSANEX.Plugin.SolutionComponents
{
  /// <summary>
  /// The per issue type thresholds in bytes: issues allocating no more than the threshold of their
  /// type are not shown. Every change gives a new dictionary to the sink's subscribers.
  /// </summary>
  [SolutionComponent]
  public class ThresholdSettings
  {
    private const long BytesInMB = 1024 * 1024;

    public static readonly IReadOnlyDictionary<IssueType, long> DefaultThresholds = new Dictionary<IssueType, long>
    {
      {IssueType.Closure, 1 * BytesInMB},
      {IssueType.Loh, 10 * BytesInMB},
      {IssueType.TopSoh, 50 * BytesInMB}
    };

    private readonly object myLock = new object();
    private readonly IDataController<IReadOnlyDictionary<IssueType, long>> myThresholds =
      DataProviders.Create(DefaultThresholds);

    public ThresholdSettings()
    {
      Sink = new ThresholdsSink(myThresholds);
    }

    public ThresholdsSink Sink { get; }

    public void SetThreshold(IssueType issueType, long thresholdInBytes)
    {
      lock (myLock)
      {
        var thresholds = myThresholds.Value.ToDictionary(pair => pair.Key, pair => pair.Value);
        if (thresholds.TryGetValue(issueType, out var current) && current == thresholdInBytes)
          return;
        thresholds[issueType] = thresholdInBytes;
        myThresholds.Value = thresholds;
      }
    }

    /// <summary>
    /// Whole megabytes, rounded up: 1 byte is 1 MB, 1 MB is 1 MB, 1 MB and 1 byte is 2 MB.
    /// </summary>
    public static int BytesToMBCeiling(long bytes) =>
      (int) Math.Min(int.MaxValue, Math.Max(0, (bytes + BytesInMB - 1) / BytesInMB));

    public static long MBToBytes(int megabytes) => megabytes * BytesInMB;

    /// <summary>
    /// The current thresholds and their changes.
    /// </summary>
    public class ThresholdsSink
    {
      public ThresholdsSink(IDataProvider<IReadOnlyDictionary<IssueType, long>> provider)
      {
        Provider = provider;
      }

      public IReadOnlyDictionary<IssueType, long> Value => Provider.Value;
      public IDataProvider<IReadOnlyDictionary<IssueType, long>> Provider { get; }
    }
  }
}
