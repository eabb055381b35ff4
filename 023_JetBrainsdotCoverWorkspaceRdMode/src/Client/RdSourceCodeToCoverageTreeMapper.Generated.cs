/*
 * Client-side protocol model exposing one call, TryFindCoverageNode, which sends an
 * RdSourceCodeInfo and receives a nullable int. The private constructor configures the call and
 * registers it as a bindable child, so binding this model also binds the call. The public
 * constructor builds a fresh call from the serializers. Read rebuilds the call from the wire
 * together with the model's RdId, in the order Write emits them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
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
using JetBrains.Serialization;
using JetBrains.Threading;

namespace JetBrains.dotCover.Workspace.RdModel.Client
{
  /// <summary>
  /// Protocol model from client publishing requests for mapping code members to coverage statements
  /// </summary>
  public class RdSourceCodeToCoverageTreeMapper : RdBindableBase
  {
    [NotNull] private readonly RdCall<RdSourceCodeInfo, int?> _TryFindCoverageNode;
    
    [NotNull] public IRdCall<RdSourceCodeInfo, int?> TryFindCoverageNode => _TryFindCoverageNode;
    
    private RdSourceCodeToCoverageTreeMapper([NotNull] RdCall<RdSourceCodeInfo, int?> tryFindCoverageNode)
    {
      _TryFindCoverageNode = tryFindCoverageNode ?? throw new ArgumentNullException(nameof(tryFindCoverageNode));
      // Both flags are set on the call before it is bound. ValueCanBeNull lets the int? result
      // come back as null.
      _TryFindCoverageNode.Async = true;
      _TryFindCoverageNode.ValueCanBeNull = true;
      // The key identifies this call among the model's children when the model is bound.
      BindableChildren.Add(new KeyValuePair<string, object>("tryFindCoverageNode", _TryFindCoverageNode));
    }
    public RdSourceCodeToCoverageTreeMapper() : this(
      new RdCall<RdSourceCodeInfo, int?>(RdSourceCodeInfo.Read, RdSourceCodeInfo.Write, ReadIntNullable, WriteIntNullable)
    )
    {}
    
    public override void Print(PrettyPrinter printer)
    {
      printer.Println("RdSourceCodeToCoverageTreeMapper (");
      using (printer.IndentCookie())
      {
        printer.Print("tryFindCoverageNode = "); _TryFindCoverageNode.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    public static CtxReadDelegate<RdSourceCodeToCoverageTreeMapper> Read = (ctx, reader) =>
    {
      // The model's id comes before the call on the wire, matching Write. WithId gives the rebuilt
      // model the id that was sent.
      var id = RdId.Read(reader);
      var tryFindCoverageNode = RdCall<RdSourceCodeInfo, int?>.Read(ctx, reader, RdSourceCodeInfo.Read, RdSourceCodeInfo.Write, ReadIntNullable, WriteIntNullable);
      var res = new RdSourceCodeToCoverageTreeMapper(tryFindCoverageNode).WithId(id);
      return res;
    };
    
    /// <summary>
    /// NullableStruct wraps the int reader so that int? values, including null, can travel;
    /// WriteIntNullable is the matching writer.
    /// </summary>
    public static CtxReadDelegate<int?> ReadIntNullable = Serializers.ReadInt.NullableStruct();

    public static CtxWriteDelegate<RdSourceCodeToCoverageTreeMapper> Write = (ctx, writer, value) =>
    {
      value.RdId.Write(writer);
      RdCall<RdSourceCodeInfo, int?>.Write(ctx, writer, value._TryFindCoverageNode);
    };
    
    public static CtxWriteDelegate<int?> WriteIntNullable = Serializers.WriteInt.NullableStruct();
  }
}
