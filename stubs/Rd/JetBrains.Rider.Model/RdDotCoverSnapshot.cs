// Stand-in for the IDE front end's protocol model of coverage (JetBrains.Rider.Model.RdDotCoverSnapshot): a snapshot
// open in a workspace: its coverage tree and the options of its view.
using System.Collections.Generic;
using JetBrains.Rd;
using JetBrains.Rd.Base;

namespace JetBrains.Rider.Model
{
  public class RdDotCoverSnapshot : RdBindableBase
  {
    private RdDotCoverSnapshot(RdDotCoverCoverageTreeViewModel coverageTree, RdDotCoverSnapshotConfigurationViewModel configuration)
    {
      CoverageTree = coverageTree;
      Configuration = configuration;
      BindableChildren.Add(new KeyValuePair<string, object>("coverageTree", CoverageTree));
      BindableChildren.Add(new KeyValuePair<string, object>("configuration", Configuration));
    }

    public RdDotCoverSnapshot() : this(new RdDotCoverCoverageTreeViewModel(), new RdDotCoverSnapshotConfigurationViewModel())
    {
    }

    public RdDotCoverCoverageTreeViewModel CoverageTree { get; }
    public RdDotCoverSnapshotConfigurationViewModel Configuration { get; }

    public static readonly CtxReadDelegate<RdDotCoverSnapshot> Read = (ctx, reader) =>
    {
      var id = RdId.Read(reader);
      return new RdDotCoverSnapshot(RdDotCoverCoverageTreeViewModel.Read(ctx, reader), RdDotCoverSnapshotConfigurationViewModel.Read(ctx, reader)).WithId(id);
    };

    public static readonly CtxWriteDelegate<RdDotCoverSnapshot> Write = (ctx, writer, value) =>
    {
      value.RdId.Write(writer);
      RdDotCoverCoverageTreeViewModel.Write(ctx, writer, value.CoverageTree);
      RdDotCoverSnapshotConfigurationViewModel.Write(ctx, writer, value.Configuration);
    };
  }
}
