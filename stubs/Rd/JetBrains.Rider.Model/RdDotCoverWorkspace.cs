// Stand-in for the IDE front end's protocol model of coverage (JetBrains.Rider.Model.RdDotCoverWorkspace): a coverage
// workspace as the front end sees it: the snapshot open in it, or null.
using System.Collections.Generic;
using JetBrains.Collections.Viewable;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;

namespace JetBrains.Rider.Model
{
  public class RdDotCoverWorkspace : RdBindableBase
  {
    private static readonly CtxReadDelegate<RdDotCoverSnapshot> ReadSnapshot = SerializersEx.NullableClass(RdDotCoverSnapshot.Read);
    private static readonly CtxWriteDelegate<RdDotCoverSnapshot> WriteSnapshot = SerializersEx.NullableClass(RdDotCoverSnapshot.Write);

    private readonly RdProperty<RdDotCoverSnapshot> mySnapshot;

    private RdDotCoverWorkspace(RdProperty<RdDotCoverSnapshot> snapshot)
    {
      mySnapshot = snapshot;
      BindableChildren.Add(new KeyValuePair<string, object>("snapshot", mySnapshot));
    }

    public RdDotCoverWorkspace() : this(new RdProperty<RdDotCoverSnapshot>(ReadSnapshot, WriteSnapshot))
    {
    }

    public IViewableProperty<RdDotCoverSnapshot> Snapshot => mySnapshot;

    public static readonly CtxReadDelegate<RdDotCoverWorkspace> Read = (ctx, reader) =>
    {
      var id = RdId.Read(reader);
      return new RdDotCoverWorkspace(RdProperty<RdDotCoverSnapshot>.Read(ctx, reader, ReadSnapshot, WriteSnapshot)).WithId(id);
    };

    public static readonly CtxWriteDelegate<RdDotCoverWorkspace> Write = (ctx, writer, value) =>
    {
      value.RdId.Write(writer);
      RdProperty<RdDotCoverSnapshot>.Write(ctx, writer, value.mySnapshot);
    };
  }
}
