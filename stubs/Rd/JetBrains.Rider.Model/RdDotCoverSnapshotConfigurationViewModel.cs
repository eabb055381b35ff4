// Stand-in for the IDE front end's protocol model of coverage
// (JetBrains.Rider.Model.RdDotCoverSnapshotConfigurationViewModel): the options of a snapshot's view that either end
// may switch: highlighting the code with its coverage, and flattening namespaces in its tree.
using System.Collections.Generic;
using JetBrains.Collections.Viewable;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;

namespace JetBrains.Rider.Model
{
  public class RdDotCoverSnapshotConfigurationViewModel : RdBindableBase
  {
    private readonly RdProperty<bool> myHighlightingEnabled;
    private readonly RdProperty<bool> myFlattenNamespaces;

    private RdDotCoverSnapshotConfigurationViewModel(RdProperty<bool> highlightingEnabled, RdProperty<bool> flattenNamespaces)
    {
      myHighlightingEnabled = highlightingEnabled;
      myFlattenNamespaces = flattenNamespaces;
      BindableChildren.Add(new KeyValuePair<string, object>("highlightingEnabled", myHighlightingEnabled));
      BindableChildren.Add(new KeyValuePair<string, object>("flattenNamespaces", myFlattenNamespaces));
    }

    public RdDotCoverSnapshotConfigurationViewModel() : this(
      new RdProperty<bool>(Serializers.ReadBool, Serializers.WriteBool), new RdProperty<bool>(Serializers.ReadBool, Serializers.WriteBool))
    {
    }

    public IViewableProperty<bool> HighlightingEnabled => myHighlightingEnabled;
    public IViewableProperty<bool> FlattenNamespaces => myFlattenNamespaces;

    public static readonly CtxReadDelegate<RdDotCoverSnapshotConfigurationViewModel> Read = (ctx, reader) =>
    {
      var id = RdId.Read(reader);
      return new RdDotCoverSnapshotConfigurationViewModel(RdProperty<bool>.Read(ctx, reader, Serializers.ReadBool, Serializers.WriteBool),
        RdProperty<bool>.Read(ctx, reader, Serializers.ReadBool, Serializers.WriteBool)).WithId(id);
    };

    public static readonly CtxWriteDelegate<RdDotCoverSnapshotConfigurationViewModel> Write = (ctx, writer, value) =>
    {
      value.RdId.Write(writer);
      RdProperty<bool>.Write(ctx, writer, value.myHighlightingEnabled);
      RdProperty<bool>.Write(ctx, writer, value.myFlattenNamespaces);
    };
  }
}
