/*
 * Describes a remote model with five asynchronous request/response calls: filtering function
 * infos, getting extended info for one function, listing assembly data, counting methods and
 * getting a snapshot path. Each call is a private RdCall exposed as an endpoint. The public
 * constructor and the static Read both go through one private constructor, which marks every call
 * Async and registers it as a named child. Read and Write move the model's RdId and then the five
 * calls in one fixed order, so the two must change together. Print and ToString render the same
 * structure for diagnostics.
 */
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.Core;
using JetBrains.Diagnostics;
using JetBrains.Lifetimes;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Tasks;
using JetBrains.Rd.Util;
using JetBrains.Serialization;
using System;
using System.Collections.Generic;

namespace JetBrains.dotCover.Workspace.RdModel.Host {
public class RdFunctionInfoExplorerModel : RdBindableBase {
  /// <summary>
  /// Kept as a concrete RdCall so Write can serialize it. Every such field is assigned once in the
  /// private constructor and never reassigned.
  /// </summary>
  [NotNull] private readonly RdCall<FilterFunctionsArg, RdFunctionInfo[]> _FilterFunctions;
  
  [NotNull] private readonly RdCall<RdFunctionInfo, RdExtendedFunctionInfo> _GetExtendedFunctionInfo;
  
  [NotNull] private readonly RdCall<Unit, RdAssemblyData[]> _GetAssembliesData;
  
  [NotNull] private readonly RdCall<Unit, int> _GetTotalMethodsCount;
  
  [NotNull] private readonly RdCall<Unit, string> _GetSnapshotPath;
  
  /// <summary>
  /// Each property returns the same instance as its backing field, typed as IRdEndpoint so callers
  /// see only the endpoint side of the call.
  /// </summary>
  [NotNull] public IRdEndpoint<FilterFunctionsArg, RdFunctionInfo[]> FilterFunctions => _FilterFunctions;
  [NotNull] public IRdEndpoint<RdFunctionInfo, RdExtendedFunctionInfo> GetExtendedFunctionInfo => _GetExtendedFunctionInfo;
  [NotNull] public IRdEndpoint<Unit, RdAssemblyData[]> GetAssembliesData => _GetAssembliesData;
  [NotNull] public IRdEndpoint<Unit, int> GetTotalMethodsCount => _GetTotalMethodsCount;
  [NotNull] public IRdEndpoint<Unit, string> GetSnapshotPath => _GetSnapshotPath;
  
  /// <summary>
  /// The only path for building the model. It rejects any null call with an ArgumentNullException
  /// naming the parameter, then stores, configures and registers the calls in that order.
  /// </summary>
  private RdFunctionInfoExplorerModel([NotNull] RdCall<FilterFunctionsArg, RdFunctionInfo[]> filterFunctions, [NotNull] RdCall<RdFunctionInfo, RdExtendedFunctionInfo> getExtendedFunctionInfo, [NotNull] RdCall<Unit, RdAssemblyData[]> getAssembliesData, [NotNull] RdCall<Unit, int> getTotalMethodsCount, [NotNull] RdCall<Unit, string> getSnapshotPath) {
    if (filterFunctions == null) throw new ArgumentNullException("filterFunctions");
    if (getExtendedFunctionInfo == null) throw new ArgumentNullException("getExtendedFunctionInfo");
    if (getAssembliesData == null) throw new ArgumentNullException("getAssembliesData");
    if (getTotalMethodsCount == null) throw new ArgumentNullException("getTotalMethodsCount");
    if (getSnapshotPath == null) throw new ArgumentNullException("getSnapshotPath");
    _FilterFunctions = filterFunctions;
    _GetExtendedFunctionInfo = getExtendedFunctionInfo;
    _GetAssembliesData = getAssembliesData;
    _GetTotalMethodsCount = getTotalMethodsCount;
    _GetSnapshotPath = getSnapshotPath;
    
    // Setting this in the shared constructor gives the same setting to calls built by the public
    // constructor and to calls rebuilt by Read.
    _FilterFunctions.Async = true;
    _GetExtendedFunctionInfo.Async = true;
    _GetAssembliesData.Async = true;
    _GetTotalMethodsCount.Async = true;
    _GetSnapshotPath.Async = true;
    
    // The string keys are the child names under which each call is attached to this model; Print
    // uses the same names.
    BindableChildren.Add(new KeyValuePair<string, object>("filterFunctions", _FilterFunctions));
    BindableChildren.Add(new KeyValuePair<string, object>("getExtendedFunctionInfo", _GetExtendedFunctionInfo));
    BindableChildren.Add(new KeyValuePair<string, object>("getAssembliesData", _GetAssembliesData));
    BindableChildren.Add(new KeyValuePair<string, object>("getTotalMethodsCount", _GetTotalMethodsCount));
    BindableChildren.Add(new KeyValuePair<string, object>("getSnapshotPath", _GetSnapshotPath));
  }
  /// <summary>
  /// Creates fresh calls with their serializers. The Unit-argument calls use ReadVoid/WriteVoid, so
  /// their requests carry no payload; the array results use the helpers below.
  /// </summary>
  public RdFunctionInfoExplorerModel() : this(
    new RdCall<FilterFunctionsArg, RdFunctionInfo[]>(FilterFunctionsArg.Read, FilterFunctionsArg.Write, ReadRdFunctionInfoArray, WriteRdFunctionInfoArray),
    new RdCall<RdFunctionInfo, RdExtendedFunctionInfo>(RdFunctionInfo.Read, RdFunctionInfo.Write, RdExtendedFunctionInfo.Read, RdExtendedFunctionInfo.Write),
    new RdCall<Unit, RdAssemblyData[]>(Serializers.ReadVoid, Serializers.WriteVoid, ReadRdAssemblyDataArray, WriteRdAssemblyDataArray),
    new RdCall<Unit, int>(Serializers.ReadVoid, Serializers.WriteVoid, Serializers.ReadInt, Serializers.WriteInt),
    new RdCall<Unit, string>(Serializers.ReadVoid, Serializers.WriteVoid, Serializers.ReadString, Serializers.WriteString)
  ) {}
  
  /// <summary>
  /// Reads in exactly the order Write emits: the RdId, then filterFunctions,
  /// getExtendedFunctionInfo, getAssembliesData, getTotalMethodsCount and getSnapshotPath. Swapping
  /// two here without the same change in Write would give one call's data to another.
  /// </summary>
  public static CtxReadDelegate<RdFunctionInfoExplorerModel> Read = (ctx, reader) => {
    var id = RdId.Read(reader);
    var filterFunctions = RdCall<FilterFunctionsArg, RdFunctionInfo[]>.Read(ctx, reader, FilterFunctionsArg.Read, FilterFunctionsArg.Write, ReadRdFunctionInfoArray, WriteRdFunctionInfoArray);
    var getExtendedFunctionInfo = RdCall<RdFunctionInfo, RdExtendedFunctionInfo>.Read(ctx, reader, RdFunctionInfo.Read, RdFunctionInfo.Write, RdExtendedFunctionInfo.Read, RdExtendedFunctionInfo.Write);
    var getAssembliesData = RdCall<Unit, RdAssemblyData[]>.Read(ctx, reader, Serializers.ReadVoid, Serializers.WriteVoid, ReadRdAssemblyDataArray, WriteRdAssemblyDataArray);
    var getTotalMethodsCount = RdCall<Unit, int>.Read(ctx, reader, Serializers.ReadVoid, Serializers.WriteVoid, Serializers.ReadInt, Serializers.WriteInt);
    var getSnapshotPath = RdCall<Unit, string>.Read(ctx, reader, Serializers.ReadVoid, Serializers.WriteVoid, Serializers.ReadString, Serializers.WriteString);
    var _res = new RdFunctionInfoExplorerModel(filterFunctions, getExtendedFunctionInfo, getAssembliesData, getTotalMethodsCount, getSnapshotPath);
    // Restores the identity read first, so the rebuilt model carries the RdId it was written with.
    _res.WithId(id);
    return _res;
  };
  
  
  /// <summary>
  /// These are declared after Read, but they are only used when Read runs or an instance is built.
  /// By then static initialization has set them. Each array is handled element by element with the
  /// element type's own serializer.
  /// </summary>
  public static CtxReadDelegate<RdFunctionInfo[]> ReadRdFunctionInfoArray = SerializersEx.Array(RdFunctionInfo.Read);
  public static CtxReadDelegate<RdAssemblyData[]> ReadRdAssemblyDataArray = SerializersEx.Array(RdAssemblyData.Read);
  
  /// <summary>
  /// Writes the RdId and then each call's own representation. This order is the contract Read
  /// depends on.
  /// </summary>
  public static CtxWriteDelegate<RdFunctionInfoExplorerModel> Write = (ctx, writer, value) => {
    value.RdId.Write(writer);
    RdCall<FilterFunctionsArg, RdFunctionInfo[]>.Write(ctx, writer, value._FilterFunctions);
    RdCall<RdFunctionInfo, RdExtendedFunctionInfo>.Write(ctx, writer, value._GetExtendedFunctionInfo);
    RdCall<Unit, RdAssemblyData[]>.Write(ctx, writer, value._GetAssembliesData);
    RdCall<Unit, int>.Write(ctx, writer, value._GetTotalMethodsCount);
    RdCall<Unit, string>.Write(ctx, writer, value._GetSnapshotPath);
    
  };
  public static CtxWriteDelegate<RdFunctionInfo[]> WriteRdFunctionInfoArray = SerializersEx.Array(RdFunctionInfo.Write);
  public static CtxWriteDelegate<RdAssemblyData[]> WriteRdAssemblyDataArray = SerializersEx.Array(RdAssemblyData.Write);
  
  /// <summary>
  /// Multi-line form: a header, one indented line per call in declaration order, then a closing
  /// parenthesis.
  /// </summary>
  public override void Print(PrettyPrinter printer) {
    printer.Println("RdFunctionInfoExplorerModel (");
    using (printer.IndentCookie()) {
      printer.Print("filterFunctions = "); _FilterFunctions.PrintEx(printer); printer.Println();
      printer.Print("getExtendedFunctionInfo = "); _GetExtendedFunctionInfo.PrintEx(printer); printer.Println();
      printer.Print("getAssembliesData = "); _GetAssembliesData.PrintEx(printer); printer.Println();
      printer.Print("getTotalMethodsCount = "); _GetTotalMethodsCount.PrintEx(printer); printer.Println();
      printer.Print("getSnapshotPath = "); _GetSnapshotPath.PrintEx(printer); printer.Println();
    }
    printer.Print(")");
  }
  /// <summary>
  /// Reuses Print with a single-line printer, so any change to Print also changes ToString.
  /// </summary>
  public override string ToString() {
    var printer = new SingleLinePrettyPrinter();
    Print(printer);
    return printer.ToString();
  }
}
}
