// Stand-in for the IDE front end's protocol model of coverage (JetBrains.Rider.Model.RdDotCoverCoverageTreeViewModel):
// the lazy coverage tree of a snapshot. The front end calls GetRoot, HasChildren and GetChildren (by node id) and
// fires Navigate; the back end answers the calls and fires TreeStructureChanged and TreeDataChanged, after which the
// front end asks again.
using System.Collections.Generic;
using JetBrains.Collections.Viewable;
using JetBrains.Core;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Tasks;

namespace JetBrains.Rider.Model
{
  public class RdDotCoverCoverageTreeViewModel : RdBindableBase
  {
    private static readonly CtxReadDelegate<List<RdDotCoverCoverageNode>> ReadNodes = SerializersEx.List(RdDotCoverCoverageNode.Read);
    private static readonly CtxWriteDelegate<List<RdDotCoverCoverageNode>> WriteNodes = SerializersEx.List(RdDotCoverCoverageNode.Write);

    private readonly RdCall<Unit, RdDotCoverCoverageNode> myGetRoot;
    private readonly RdCall<int, bool> myHasChildren;
    private readonly RdCall<int, List<RdDotCoverCoverageNode>> myGetChildren;
    private readonly RdSignal<int> myNavigate;
    private readonly RdSignal<Unit> myTreeStructureChanged;
    private readonly RdSignal<Unit> myTreeDataChanged;

    private RdDotCoverCoverageTreeViewModel(RdCall<Unit, RdDotCoverCoverageNode> getRoot, RdCall<int, bool> hasChildren,
      RdCall<int, List<RdDotCoverCoverageNode>> getChildren, RdSignal<int> navigate, RdSignal<Unit> treeStructureChanged, RdSignal<Unit> treeDataChanged)
    {
      myGetRoot = getRoot;
      myHasChildren = hasChildren;
      myGetChildren = getChildren;
      myNavigate = navigate;
      myTreeStructureChanged = treeStructureChanged;
      myTreeDataChanged = treeDataChanged;
      BindableChildren.Add(new KeyValuePair<string, object>("getRoot", myGetRoot));
      BindableChildren.Add(new KeyValuePair<string, object>("hasChildren", myHasChildren));
      BindableChildren.Add(new KeyValuePair<string, object>("getChildren", myGetChildren));
      BindableChildren.Add(new KeyValuePair<string, object>("navigate", myNavigate));
      BindableChildren.Add(new KeyValuePair<string, object>("treeStructureChanged", myTreeStructureChanged));
      BindableChildren.Add(new KeyValuePair<string, object>("treeDataChanged", myTreeDataChanged));
    }

    public RdDotCoverCoverageTreeViewModel() : this(
      new RdCall<Unit, RdDotCoverCoverageNode>(Serializers.ReadVoid, Serializers.WriteVoid, RdDotCoverCoverageNode.Read, RdDotCoverCoverageNode.Write),
      new RdCall<int, bool>(Serializers.ReadInt, Serializers.WriteInt, Serializers.ReadBool, Serializers.WriteBool),
      new RdCall<int, List<RdDotCoverCoverageNode>>(Serializers.ReadInt, Serializers.WriteInt, ReadNodes, WriteNodes),
      new RdSignal<int>(Serializers.ReadInt, Serializers.WriteInt),
      new RdSignal<Unit>(Serializers.ReadVoid, Serializers.WriteVoid),
      new RdSignal<Unit>(Serializers.ReadVoid, Serializers.WriteVoid))
    {
    }

    public RdCall<Unit, RdDotCoverCoverageNode> GetRoot => myGetRoot;
    public RdCall<int, bool> HasChildren => myHasChildren;
    public RdCall<int, List<RdDotCoverCoverageNode>> GetChildren => myGetChildren;
    public ISignal<int> Navigate => myNavigate;
    public ISignal<Unit> TreeStructureChanged => myTreeStructureChanged;
    public ISignal<Unit> TreeDataChanged => myTreeDataChanged;

    public static readonly CtxReadDelegate<RdDotCoverCoverageTreeViewModel> Read = (ctx, reader) =>
    {
      var id = RdId.Read(reader);
      return new RdDotCoverCoverageTreeViewModel(
        RdCall<Unit, RdDotCoverCoverageNode>.Read(ctx, reader, Serializers.ReadVoid, Serializers.WriteVoid, RdDotCoverCoverageNode.Read, RdDotCoverCoverageNode.Write),
        RdCall<int, bool>.Read(ctx, reader, Serializers.ReadInt, Serializers.WriteInt, Serializers.ReadBool, Serializers.WriteBool),
        RdCall<int, List<RdDotCoverCoverageNode>>.Read(ctx, reader, Serializers.ReadInt, Serializers.WriteInt, ReadNodes, WriteNodes),
        RdSignal<int>.Read(ctx, reader, Serializers.ReadInt, Serializers.WriteInt),
        RdSignal<Unit>.Read(ctx, reader, Serializers.ReadVoid, Serializers.WriteVoid),
        RdSignal<Unit>.Read(ctx, reader, Serializers.ReadVoid, Serializers.WriteVoid)).WithId(id);
    };

    public static readonly CtxWriteDelegate<RdDotCoverCoverageTreeViewModel> Write = (ctx, writer, value) =>
    {
      value.RdId.Write(writer);
      RdCall<Unit, RdDotCoverCoverageNode>.Write(ctx, writer, value.myGetRoot);
      RdCall<int, bool>.Write(ctx, writer, value.myHasChildren);
      RdCall<int, List<RdDotCoverCoverageNode>>.Write(ctx, writer, value.myGetChildren);
      RdSignal<int>.Write(ctx, writer, value.myNavigate);
      RdSignal<Unit>.Write(ctx, writer, value.myTreeStructureChanged);
      RdSignal<Unit>.Write(ctx, writer, value.myTreeDataChanged);
    };
  }
}
