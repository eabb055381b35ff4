/*
 * Bundles one processing request for an Rd connection: a progress id, an array of snapshot
 * strings, a session id and a list of RdRawSnapshotGroupInfo. Read and Write interleave plain
 * string reads and writes with collection delegates. These delegates are built from Rd's
 * SerializersEx over the element delegates, and the group list hands each element to
 * RdRawSnapshotGroupInfo.Read or Write. Equality and hashing go by collection content rather than
 * collection identity.
 */
using System.Linq;
using JetBrains.Collections;
using JetBrains.Rd.Base;

namespace JetBrains.dotCover.Workspace.RdModel.Client
{
  public class ProcessSnapshotsArg : JetBrains.Rd.Base.IPrintable, System.IEquatable<ProcessSnapshotsArg>
  {
    #region Fields
    [JetBrains.Annotations.NotNull] public string ProgressId {get; private set;}
    [JetBrains.Annotations.NotNull] public string[] Snapshots {get; private set;}
    [JetBrains.Annotations.NotNull] public string SessionId {get; private set;}
    /// <summary>
    /// The array and the list are kept by the reference passed in. Equals and GetHashCode therefore
    /// reflect whatever the collections hold at the moment of the call.
    /// </summary>
    [JetBrains.Annotations.NotNull] public System.Collections.Generic.List<JetBrains.dotCover.Workspace.RdModel.Client.RdRawSnapshotGroupInfo> GroupsInfo {get; private set;}
    #endregion
    
    #region Constructor
    public ProcessSnapshotsArg(
      [JetBrains.Annotations.NotNull] string progressId,
      [JetBrains.Annotations.NotNull] string[] snapshots,
      [JetBrains.Annotations.NotNull] string sessionId,
      [JetBrains.Annotations.NotNull] System.Collections.Generic.List<JetBrains.dotCover.Workspace.RdModel.Client.RdRawSnapshotGroupInfo> groupsInfo
    )
    {
      // All four arguments must be non-null. An empty array or empty list is accepted, so a
      // request with zero snapshots or zero groups constructs normally.
      if (progressId == null) throw new System.ArgumentNullException("progressId");
      if (snapshots == null) throw new System.ArgumentNullException("snapshots");
      if (sessionId == null) throw new System.ArgumentNullException("sessionId");
      if (groupsInfo == null) throw new System.ArgumentNullException("groupsInfo");
      
      ProgressId = progressId;
      Snapshots = snapshots;
      SessionId = sessionId;
      GroupsInfo = groupsInfo;
    }
    #endregion
    
    #region Deconstruct
    public void Deconstruct([JetBrains.Annotations.NotNull] out string progressId, [JetBrains.Annotations.NotNull] out string[] snapshots, [JetBrains.Annotations.NotNull] out string sessionId, [JetBrains.Annotations.NotNull] out System.Collections.Generic.List<JetBrains.dotCover.Workspace.RdModel.Client.RdRawSnapshotGroupInfo> groupsInfo)
    {
      progressId = ProgressId;
      snapshots = Snapshots;
      sessionId = SessionId;
      groupsInfo = GroupsInfo;
    }
    #endregion
    
    #region Serialization.Read
    public static JetBrains.Rd.CtxReadDelegate<JetBrains.dotCover.Workspace.RdModel.Client.ProcessSnapshotsArg> Read = (ctx, reader) =>
    {
      // Wire order is progress id, snapshots, session id, groups. Write emits the same sequence.
      var progressId = reader.ReadString();
      var snapshots = ReadStringArray(ctx, reader);
      var sessionId = reader.ReadString();
      var groupsInfo = ReadRdRawSnapshotGroupInfoList(ctx, reader);
      var _result = new JetBrains.dotCover.Workspace.RdModel.Client.ProcessSnapshotsArg(progressId, snapshots, sessionId, groupsInfo);
      return _result;
    };
    
    /// <summary>
    /// Read reaches these fields only when it is invoked, and by then every static initializer of
    /// the class has run. Declaring them after Read is therefore harmless.
    /// </summary>
    public static JetBrains.Rd.CtxReadDelegate<string[]> ReadStringArray = JetBrains.Rd.Impl.SerializersEx.Array<string>(JetBrains.Rd.Impl.Serializers.ReadString);
    /// <summary>
    /// The element delegate's current value is passed once, when this class initializes. The list
    /// reader keeps using that delegate afterwards.
    /// </summary>
    public static JetBrains.Rd.CtxReadDelegate<System.Collections.Generic.List<JetBrains.dotCover.Workspace.RdModel.Client.RdRawSnapshotGroupInfo>> ReadRdRawSnapshotGroupInfoList = JetBrains.Rd.Impl.SerializersEx.List<JetBrains.dotCover.Workspace.RdModel.Client.RdRawSnapshotGroupInfo>(JetBrains.dotCover.Workspace.RdModel.Client.RdRawSnapshotGroupInfo.Read);
    #endregion
    
    #region Serialization.Write
    public static JetBrains.Rd.CtxWriteDelegate<JetBrains.dotCover.Workspace.RdModel.Client.ProcessSnapshotsArg> Write = (ctx, writer, value) =>
    {
      writer.Write(value.ProgressId);
      WriteStringArray(ctx, writer, value.Snapshots);
      writer.Write(value.SessionId);
      WriteRdRawSnapshotGroupInfoList(ctx, writer, value.GroupsInfo);
    };
    
    /// <summary>
    /// Built the same way as the reader, with the string writer applied to each array element.
    /// </summary>
    public static JetBrains.Rd.CtxWriteDelegate<string[]> WriteStringArray = JetBrains.Rd.Impl.SerializersEx.Array<string>(JetBrains.Rd.Impl.Serializers.WriteString);
    public static JetBrains.Rd.CtxWriteDelegate<System.Collections.Generic.List<JetBrains.dotCover.Workspace.RdModel.Client.RdRawSnapshotGroupInfo>> WriteRdRawSnapshotGroupInfoList = JetBrains.Rd.Impl.SerializersEx.List<JetBrains.dotCover.Workspace.RdModel.Client.RdRawSnapshotGroupInfo>(JetBrains.dotCover.Workspace.RdModel.Client.RdRawSnapshotGroupInfo.Write);
    #endregion
    
    
    #region Equals
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((ProcessSnapshotsArg) obj);
    }
    
    public bool Equals(ProcessSnapshotsArg other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      
      // SequenceEqual compares in order, so the same snapshots listed in a different order make
      // two requests unequal. Group elements compare through their own equality.
      return ProgressId == other.ProgressId
        && Snapshots.SequenceEqual(other.Snapshots)
        && SessionId == other.SessionId
        && GroupsInfo.SequenceEqual(other.GroupsInfo);
    }
    #endregion
    
    #region Hash code
    public override int GetHashCode()
    {
      int hash = 0;
      hash = hash * 31 + ProgressId.GetHashCode();
      // Collections are hashed by content to match the content comparison in Equals. An array's
      // own GetHashCode would depend on reference identity instead.
      hash = hash * 31 + Snapshots.ContentHashCode();
      hash = hash * 31 + SessionId.GetHashCode();
      hash = hash * 31 + GroupsInfo.ContentHashCode();
      return hash;
    }
    #endregion
    
    #region ToString
    
    public override string ToString()
    {
      var printer = new JetBrains.Rd.Util.SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    #endregion
    
    #region IPrintable
    
    public void Print(JetBrains.Rd.Util.PrettyPrinter printer)
    {
      printer.Println("ProcessSnapshotsArg (");
      using (printer.IndentCookie())
      {
        printer.Print("progressId = ");ProgressId.PrintEx(printer);printer.Println();
        // PrintEx renders the whole array inside the same indented block as the scalar fields.
        printer.Print("snapshots = ");Snapshots.PrintEx(printer);printer.Println();
        printer.Print("sessionId = ");SessionId.PrintEx(printer);printer.Println();
        printer.Print("groupsInfo = ");GroupsInfo.PrintEx(printer);printer.Println();
      }
      printer.Print(")");
    }
    #endregion
  }
}
