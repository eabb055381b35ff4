/*
 * Exposes two remote calls to a peer over the Rd protocol: one takes no argument and answers with
 * a bool, and the other takes a bool and answers with nothing. Both calls are marked async and
 * registered as bindable children under fixed string keys, so they bind along with this object.
 * Instances come either from the public constructor, which builds fresh calls, or from Read, which
 * rebuilds them from a stream that Write lays out in the same order.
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
  public class RdAutoPropertiesFilterConfigurator : RdBindableBase
  {
    [NotNull]private readonly RdCall<Unit, bool> _HasCurrentlyExcludedNodes;
    [NotNull]private readonly RdCall<bool, Unit> _SetHideAutoProperties;
    
    [NotNull]
    public IRdCall<Unit, bool> HasCurrentlyExcludedNodes { get {return _HasCurrentlyExcludedNodes;}}
    [NotNull]
    public IRdCall<bool, Unit> SetHideAutoProperties { get {return _SetHideAutoProperties;}}
    
    /// <summary>
    /// Both construction paths end here. Every instance therefore has non-null calls, both flagged
    /// Async and both listed as children under keys the peer must also use.
    /// </summary>
    private RdAutoPropertiesFilterConfigurator([NotNull] RdCall<Unit, bool> hasCurrentlyExcludedNodes, [NotNull] RdCall<bool, Unit> setHideAutoProperties)
    {
      if (hasCurrentlyExcludedNodes == null) throw new ArgumentNullException("hasCurrentlyExcludedNodes");
      if (setHideAutoProperties == null) throw new ArgumentNullException("setHideAutoProperties");
      _HasCurrentlyExcludedNodes = hasCurrentlyExcludedNodes;
      _SetHideAutoProperties = setHideAutoProperties;
      _HasCurrentlyExcludedNodes.Async = true;
      _SetHideAutoProperties.Async = true;
      
      BindableChildren.Add(new KeyValuePair<string, object>("hasCurrentlyExcludedNodes", _HasCurrentlyExcludedNodes));
      BindableChildren.Add(new KeyValuePair<string, object>("setHideAutoProperties", _SetHideAutoProperties));
    }
    
    /// <summary>
    /// Unit is sent with the void serializers and bool with the bool ones. These pairs must match
    /// the ones Read passes, or a rebuilt call would decode differently from a fresh one.
    /// </summary>
    public RdAutoPropertiesFilterConfigurator() : this(
      new RdCall<Unit, bool>(Serializers.ReadVoid, Serializers.WriteVoid, Serializers.ReadBool, Serializers.WriteBool), 
      new RdCall<bool, Unit>(Serializers.ReadBool, Serializers.WriteBool, Serializers.ReadVoid, Serializers.WriteVoid)
      ) {}
    
    public  override void Print(PrettyPrinter printer)
    {
      printer.Println("RdAutoPropertiesFilterConfigurator (");
      using (printer.IndentCookie())
      {
        printer.Print("hasCurrentlyExcludedNodes = "); _HasCurrentlyExcludedNodes.PrintEx(printer); printer.Println();
        printer.Print("setHideAutoProperties = "); _SetHideAutoProperties.PrintEx(printer); printer.Println();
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
    /// Reads the identifier first, then each call in field order. It attaches the identifier with
    /// WithId so the rebuilt object keeps the writer's identity.
    /// </summary>
    public static CtxReadDelegate<RdAutoPropertiesFilterConfigurator> Read = (ctx, reader) =>
    {
      var id = RdId.Read(reader);
      var hasCurrentlyExcludedNodes = RdCall<Unit, bool>.Read(ctx, reader, Serializers.ReadVoid, Serializers.WriteVoid, Serializers.ReadBool, Serializers.WriteBool);
      var setHideAutoProperties = RdCall<bool, Unit>.Read(ctx, reader, Serializers.ReadBool, Serializers.WriteBool, Serializers.ReadVoid, Serializers.WriteVoid);
      var _result = new RdAutoPropertiesFilterConfigurator(hasCurrentlyExcludedNodes, setHideAutoProperties).WithId(id);
      return _result;
    };
    
    /// <summary>
    /// Emits the identifier, then hasCurrentlyExcludedNodes, then setHideAutoProperties, which is
    /// the exact order Read consumes. Changing either side alone breaks decoding.
    /// </summary>
    public static CtxWriteDelegate<RdAutoPropertiesFilterConfigurator> Write = (ctx, writer, value) =>
    {
      value.RdId.Write(writer);
      RdCall<Unit, bool>.Write(ctx, writer, value._HasCurrentlyExcludedNodes);
      RdCall<bool, Unit>.Write(ctx, writer, value._SetHideAutoProperties);
    };
  }
}
