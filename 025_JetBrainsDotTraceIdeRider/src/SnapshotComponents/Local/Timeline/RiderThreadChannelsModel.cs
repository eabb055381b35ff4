/*
 * Gives the timeline's thread channels a sort order that lists threads with a larger numeric
 * payload first.
 */
using System;
using System.Collections.Generic;
using JetBrains.Application.Components;
using JetBrains.Common.Timeline.EventLog.Interface;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DotTrace.DataStructures.Other;
using JetBrains.DotTrace.DataStructures.Snapshot;
using JetBrains.DotTrace.Features.SnapshotComponents.Local.Timeline.Model;
using JetBrains.DotTrace.Features.Timeline.Threads;

namespace JetBrains.DotTrace.Ide.Rider.SnapshotComponents.Local.Timeline
{
  [SnapshotComponent]
  public class RiderThreadChannelsModel : IHideImplementation<ChannelsContainer>, ITimelineChannelsModel
  {
    public IDataProvider<Comparison<WithPayload<ThreadId>>> ComparisonProvider
    {
      get
      {
        // The arguments are swapped (y before x) so the sort runs descending. For payloads 5.0 and
        // 2.0 this computes Compare(2.0, 5.0) < 0, so the 5.0 thread comes first.
        Comparison<WithPayload<ThreadId>> byPayloadDescending =
          (x, y) => Comparer<double>.Default.Compare(y.Payload, x.Payload);
        // Each read of the property builds a new comparison and wraps it in a new data provider.
        return ConstructorEx.AsDataProvider(byPayloadDescending);
      }
    }
  }
}
