/*
 * Exposes a single Rd call that takes an RdSourceCodeInfo describing a code location and answers
 * with a nullable int. The public constructor builds that call from RdSourceCodeInfo's serializers
 * and this class's nullable int serializers. Read instead restores the RdId and the call from the
 * stream and wires them together through the private constructor. Both paths register the call as
 * a bindable child, so binding the mapper also binds the call.
 */
namespace JetBrains.dotCover.Workspace.RdModel.Host
{
  using System;
  using System.Collections.Generic;
  using JetBrains.Annotations;
  using JetBrains.Collections;
  using JetBrains.Diagnostics;
  using JetBrains.Lifetimes;
  using JetBrains.Rd;
  using JetBrains.Rd.Base;
  using JetBrains.Rd.Calc;
  using JetBrains.Rd.Impl;
  using JetBrains.Rd.Tasks;
  using JetBrains.Rd.Util;
  using JetBrains.Serialization;
  using JetBrains.Threading;
  
  public class RdSourceCodeToCoverageTreeMapper : RdBindableBase
  {
    [NotNull]
    private readonly RdCall<RdSourceCodeInfo, int?> _TryFindCoverageNode;
    [NotNull]
    public IRdEndpoint<RdSourceCodeInfo, int?> TryFindCoverageNode
    {
      get
      {
        return _TryFindCoverageNode;
      }
    }
    
    private RdSourceCodeToCoverageTreeMapper([NotNull] RdCall<RdSourceCodeInfo, int?> tryFindCoverageNode)
    {
      if (tryFindCoverageNode == null) throw new ArgumentNullException("tryFindCoverageNode");
      
      _TryFindCoverageNode = tryFindCoverageNode;
      // Both construction paths set these flags, so a call restored by Read behaves like a freshly
      // created one; ValueCanBeNull lets the int? result be null.
      _TryFindCoverageNode.Async = true;
      _TryFindCoverageNode.ValueCanBeNull = true;
      
      // Registering the call under the name tryFindCoverageNode makes it one of this object's
      // bindable children, so it is bound along with the mapper.
      BindableChildren.Add(new KeyValuePair<string, object>("tryFindCoverageNode", _TryFindCoverageNode));
    }
    public RdSourceCodeToCoverageTreeMapper() : this(new RdCall<RdSourceCodeInfo, int?>(RdSourceCodeInfo.Read, RdSourceCodeInfo.Write, ReadIntNullable, WriteIntNullable)) {}
    override public void Print(PrettyPrinter printer)
    {
      printer.Println("RdSourceCodeToCoverageTreeMapper (");
      using (printer.IndentCookie())
      {
        printer.Print("tryFindCoverageNode = "); _TryFindCoverageNode.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    override public string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    public static CtxReadDelegate<RdSourceCodeToCoverageTreeMapper> Read = (ctx, reader) =>
    {
      var id = RdId.Read(reader);
      RdCall<RdSourceCodeInfo, int?> tryFindCoverageNode = RdCall<RdSourceCodeInfo, int?>.Read(ctx, reader, RdSourceCodeInfo.Read, RdSourceCodeInfo.Write, ReadIntNullable, WriteIntNullable);
      // WithId reattaches the RdId read above. Write emits the id before the call, and this
      // reading order must match it.
      var res = new RdSourceCodeToCoverageTreeMapper(tryFindCoverageNode).WithId(id);
      return res;
    };
    
    /// <summary>
    /// NullableStruct wraps the plain int serializer so that an absent result travels as null
    /// rather than as a number.
    /// </summary>
    public static CtxReadDelegate<int?> ReadIntNullable = JetBrains.Rd.Impl.SerializersEx.NullableStruct<int>(JetBrains.Rd.Impl.Serializers.ReadInt);
    public static CtxWriteDelegate<RdSourceCodeToCoverageTreeMapper> Write = (ctx, writer, value) =>
    {
      value.RdId.Write(writer);
      // The call is written right after the id, in the same order Read expects.
      RdCall<RdSourceCodeInfo, int?>.Write(ctx, writer, value._TryFindCoverageNode);
    };
    public static CtxWriteDelegate<int?> WriteIntNullable = JetBrains.Rd.Impl.SerializersEx.NullableStruct<int>(JetBrains.Rd.Impl.Serializers.WriteInt);
  }
}
