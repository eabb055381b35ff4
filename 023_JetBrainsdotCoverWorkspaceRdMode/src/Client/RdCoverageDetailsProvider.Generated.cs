/*
 * Exposes four remote calls a peer can invoke to fetch coverage numbers. One serves the root and
 * takes no argument, one serves the children and one a single node, both taking an int argument,
 * and one returns a string. Results come back as RdCoverageDetails values, or as a list of them
 * for children, encoded with that type's own Read and Write. All four calls are marked async and
 * registered as bindable children under fixed keys, and instances are built fresh by the public
 * constructor or rebuilt by Read from a stream that Write lays out as the identifier followed by
 * the four calls in declaration order.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Collections;
using JetBrains.Collections.Viewable;
using JetBrains.Core;
using JetBrains.Diagnostics;
using JetBrains.Lifetimes;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Tasks;
using JetBrains.Rd.Util;

namespace JetBrains.dotCover.Workspace.RdModel.Client
{
  public class RdCoverageDetailsProvider : RdBindableBase
  {
    [NotNull]private readonly RdCall<Unit, RdCoverageDetails> _GetRootDetails;
    [NotNull]private readonly RdCall<int, List<RdCoverageDetails>> _GetChildDetails;
    [NotNull]private readonly RdCall<int, RdCoverageDetails> _GetNodeDetails;
    [NotNull]private readonly RdCall<Unit, string> _GetDetailsChangedSignalId;
    
    [NotNull]
    public IRdCall<Unit, RdCoverageDetails> GetRootDetails { get {return _GetRootDetails;}}
    [NotNull]
    public IRdCall<int, List<RdCoverageDetails>> GetChildDetails { get {return _GetChildDetails;}}
    [NotNull]
    public IRdCall<int, RdCoverageDetails> GetNodeDetails { get {return _GetNodeDetails;}}
    [NotNull]
    public IRdCall<Unit, string> GetDetailsChangedSignalId { get {return _GetDetailsChangedSignalId;}}
    
    /// <summary>
    /// Both construction paths share this constructor. Every call must be non-null, is flagged
    /// Async, and is listed under a key the peer must also use.
    /// </summary>
    private RdCoverageDetailsProvider([NotNull] RdCall<Unit, RdCoverageDetails> getRootDetails, [NotNull] RdCall<int, List<RdCoverageDetails>> getChildDetails, [NotNull] RdCall<int, RdCoverageDetails> getNodeDetails, [NotNull] RdCall<Unit, string> getDetailsChangedSignalId)
    {
      if (getRootDetails == null) throw new ArgumentNullException("getRootDetails");
      if (getChildDetails == null) throw new ArgumentNullException("getChildDetails");
      if (getNodeDetails == null) throw new ArgumentNullException("getNodeDetails");
      if (getDetailsChangedSignalId == null) throw new ArgumentNullException("getDetailsChangedSignalId");
      _GetRootDetails = getRootDetails;
      _GetChildDetails = getChildDetails;
      _GetNodeDetails = getNodeDetails;
      _GetDetailsChangedSignalId = getDetailsChangedSignalId;
      _GetRootDetails.Async = true;
      _GetChildDetails.Async = true;
      _GetNodeDetails.Async = true;
      _GetDetailsChangedSignalId.Async = true;
      
      BindableChildren.Add(new KeyValuePair<string, object>("getRootDetails", _GetRootDetails));
      BindableChildren.Add(new KeyValuePair<string, object>("getChildDetails", _GetChildDetails));
      BindableChildren.Add(new KeyValuePair<string, object>("getNodeDetails", _GetNodeDetails));
      BindableChildren.Add(new KeyValuePair<string, object>("getDetailsChangedSignalId", _GetDetailsChangedSignalId));
    }
    
    /// <summary>
    /// The serializer pairs here must equal those in Read for each call. The list call uses the
    /// list delegates declared below, which are built from the element delegates.
    /// </summary>
    public RdCoverageDetailsProvider() : this(
      new RdCall<Unit, RdCoverageDetails>(Serializers.ReadVoid, Serializers.WriteVoid, RdCoverageDetails.Read, RdCoverageDetails.Write), 
      new RdCall<int, List<RdCoverageDetails>>(Serializers.ReadInt, Serializers.WriteInt, ReadRdCoverageDetailsList, WriteRdCoverageDetailsList), 
      new RdCall<int, RdCoverageDetails>(Serializers.ReadInt, Serializers.WriteInt, RdCoverageDetails.Read, RdCoverageDetails.Write), 
      new RdCall<Unit, string>(Serializers.ReadVoid, Serializers.WriteVoid, Serializers.ReadString, Serializers.WriteString)
      ) {}
    
    public  override void Print(PrettyPrinter printer)
    {
      printer.Println("RdCoverageDetailsProvider (");
      using (printer.IndentCookie())
      {
        printer.Print("getRootDetails = "); _GetRootDetails.PrintEx(printer); printer.Println();
        printer.Print("getChildDetails = "); _GetChildDetails.PrintEx(printer); printer.Println();
        printer.Print("getNodeDetails = "); _GetNodeDetails.PrintEx(printer); printer.Println();
        printer.Print("getDetailsChangedSignalId = "); _GetDetailsChangedSignalId.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    /// <summary>
    /// Wraps the element reader so that a whole list of details is read. It is declared before
    /// Read, while its writer counterpart sits at the end of the class.
    /// </summary>
    public static CtxReadDelegate<List<RdCoverageDetails>> ReadRdCoverageDetailsList = JetBrains.Rd.Impl.SerializersEx.List<RdCoverageDetails>(RdCoverageDetails.Read);
    /// <summary>
    /// Reads the identifier, then the four calls in the order Write emits them, and stamps the
    /// rebuilt object with the identifier via WithId.
    /// </summary>
    public static CtxReadDelegate<RdCoverageDetailsProvider> Read = (ctx, reader) =>
    {
      var id = RdId.Read(reader);
      var getRootDetails = RdCall<Unit, RdCoverageDetails>.Read(ctx, reader, Serializers.ReadVoid, Serializers.WriteVoid, RdCoverageDetails.Read, RdCoverageDetails.Write);
      // WriteRdCoverageDetailsList is looked up when this lambda runs, not when it is created, so
      // its later declaration does not leave it null here.
      var getChildDetails = RdCall<int, List<RdCoverageDetails>>.Read(ctx, reader, Serializers.ReadInt, Serializers.WriteInt, ReadRdCoverageDetailsList, WriteRdCoverageDetailsList);
      var getNodeDetails = RdCall<int, RdCoverageDetails>.Read(ctx, reader, Serializers.ReadInt, Serializers.WriteInt, RdCoverageDetails.Read, RdCoverageDetails.Write);
      var getDetailsChangedSignalId = RdCall<Unit, string>.Read(ctx, reader, Serializers.ReadVoid, Serializers.WriteVoid, Serializers.ReadString, Serializers.WriteString);
      var _result = new RdCoverageDetailsProvider(getRootDetails, getChildDetails, getNodeDetails, getDetailsChangedSignalId).WithId(id);
      return _result;
    };
    
    /// <summary>
    /// The order must mirror Read: identifier, root, child, node, then the signal-id call. Moving
    /// one line on either side shifts every later field.
    /// </summary>
    public static CtxWriteDelegate<RdCoverageDetailsProvider> Write = (ctx, writer, value) =>
    {
      value.RdId.Write(writer);
      RdCall<Unit, RdCoverageDetails>.Write(ctx, writer, value._GetRootDetails);
      RdCall<int, List<RdCoverageDetails>>.Write(ctx, writer, value._GetChildDetails);
      RdCall<int, RdCoverageDetails>.Write(ctx, writer, value._GetNodeDetails);
      RdCall<Unit, string>.Write(ctx, writer, value._GetDetailsChangedSignalId);
    };
    
    /// <summary>
    /// Counterpart of ReadRdCoverageDetailsList; it applies RdCoverageDetails.Write to each element
    /// of the child list.
    /// </summary>
    public static CtxWriteDelegate<List<RdCoverageDetails>> WriteRdCoverageDetailsList = JetBrains.Rd.Impl.SerializersEx.List<RdCoverageDetails>(RdCoverageDetails.Write);
  }
}
