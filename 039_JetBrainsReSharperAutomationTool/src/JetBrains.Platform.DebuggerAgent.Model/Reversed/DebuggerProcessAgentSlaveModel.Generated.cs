/*
 * Holds the answering end of the same two-member extension that the Direct model calls: the
 * trace-category list property, and an endpoint that receives a process id and returns a
 * RuntimeInfo. The public constructor builds both members, registers RuntimeInfo's serializers and
 * binds at top level under the shared name "DebuggerProcessAgentSlaveModel". Member keys and wire
 * formats here must therefore match the calling model exactly. RuntimeInfo, below, is the answer
 * type: a list of runtime version strings sent as a string list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Tasks;
using JetBrains.Rd.Util;

namespace JetBrains.Platform.DebuggerAgent.Model.Reversed
{
  /// <summary>
  /// <p>The 32-bit helper's end of the helper protocol: the worker sets the log categories to trace and calls
  /// calculateRuntimes with a process id; the helper answers with the runtimes loaded into that process.</p>
  /// </summary>
  public class DebuggerProcessAgentSlaveModel : RdExtBase
  {
    [NotNull] private readonly RdProperty<List<string>> _TraceCategories;
    /// <summary>
    /// This side holds an endpoint rather than a call, so it answers calculateRuntimes requests
    /// instead of sending them.
    /// </summary>
    [NotNull] private readonly RdEndpoint<int, RuntimeInfo> _CalculateRuntimes;

    [NotNull] public IViewableProperty<List<string>> TraceCategories { get { return _TraceCategories; } }
    [NotNull] public IRdEndpoint<int, RuntimeInfo> CalculateRuntimes { get { return _CalculateRuntimes; } }

    private DebuggerProcessAgentSlaveModel([NotNull] RdProperty<List<string>> traceCategories, [NotNull] RdEndpoint<int, RuntimeInfo> calculateRuntimes)
    {
      if (traceCategories == null) throw new ArgumentNullException("traceCategories");
      if (calculateRuntimes == null) throw new ArgumentNullException("calculateRuntimes");
      _TraceCategories = traceCategories;
      _CalculateRuntimes = calculateRuntimes;
      _TraceCategories.OptimizeNested = true;
      // Async is set on the endpoint only, while both members are still unbound; the property
      // keeps its defaults apart from OptimizeNested.
      _CalculateRuntimes.Async = true;

      // These keys must match the Direct model's keys, or a member finds no partner on the other
      // end.
      BindableChildren.Add(new KeyValuePair<string, object>("traceCategories", _TraceCategories));
      BindableChildren.Add(new KeyValuePair<string, object>("calculateRuntimes", _CalculateRuntimes));
    }

    /// <summary>
    /// The endpoint reads the int argument and writes the RuntimeInfo answer, the reverse of the
    /// Direct call's roles over the same formats.
    /// </summary>
    private DebuggerProcessAgentSlaveModel() : this(
      new RdProperty<List<string>>(ReadStringList, WriteStringList),
      new RdEndpoint<int, RuntimeInfo>(Serializers.ReadInt, Serializers.WriteInt, RuntimeInfo.Read, RuntimeInfo.Write)
      ) {}

    public DebuggerProcessAgentSlaveModel(Lifetime lifetime, IProtocol protocol) : this()
    {
      // Registering comes before binding, so RuntimeInfo is known to the protocol when the first
      // answer is written.
      Register(protocol.Serializers);
      BindTopLevel(lifetime, protocol, "DebuggerProcessAgentSlaveModel");
    }

    private static void Register(ISerializers serializers)
    {
      serializers.Register<RuntimeInfo>(RuntimeInfo.Read, RuntimeInfo.Write);
    }

    public static CtxReadDelegate<List<string>> ReadStringList = SerializersEx.List<string>(Serializers.ReadString);
    public static CtxWriteDelegate<List<string>> WriteStringList = SerializersEx.List<string>(Serializers.WriteString);

    public override void Print(PrettyPrinter printer)
    {
      printer.Println("DebuggerProcessAgentSlaveModel (");
      using (printer.IndentCookie())
      {
        printer.Print("traceCategories = "); _TraceCategories.PrintEx(printer); printer.Println();
        printer.Print("calculateRuntimes = "); _CalculateRuntimes.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }

    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
  }


  /// <summary>
  /// <p>The versions of the .NET Framework runtimes loaded into one process ("v4.0.30319").</p>
  /// </summary>
  public class RuntimeInfo : IPrintable, IEquatable<RuntimeInfo>
  {
    /// <summary>
    /// The list is kept as passed; an empty list is allowed and goes out as an empty list.
    /// </summary>
    [NotNull] public List<string> LoadedRuntimes { get; private set; }

    public RuntimeInfo([NotNull] List<string> loadedRuntimes)
    {
      if (loadedRuntimes == null) throw new ArgumentNullException("loadedRuntimes");
      LoadedRuntimes = loadedRuntimes;
    }

    public void Deconstruct([NotNull] out List<string> loadedRuntimes)
    {
      loadedRuntimes = LoadedRuntimes;
    }

    /// <summary>
    /// The whole value is one string list with nothing else on the wire, so Read and Write must
    /// stay a matching pair.
    /// </summary>
    public static CtxReadDelegate<RuntimeInfo> Read = (ctx, reader) =>
    {
      var loadedRuntimes = ReadStringList(ctx, reader);
      var _result = new RuntimeInfo(loadedRuntimes);
      return _result;
    };
    /// <summary>
    /// This field is declared after Read but is used only when Read's lambda runs, by which time
    /// all static fields are set.
    /// </summary>
    public static CtxReadDelegate<List<string>> ReadStringList = SerializersEx.List<string>(Serializers.ReadString);

    public static CtxWriteDelegate<RuntimeInfo> Write = (ctx, writer, value) =>
    {
      WriteStringList(ctx, writer, value.LoadedRuntimes);
    };
    public static CtxWriteDelegate<List<string>> WriteStringList = SerializersEx.List<string>(Serializers.WriteString);

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RuntimeInfo) obj);
    }

    public bool Equals(RuntimeInfo other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // The comparison is order-sensitive: the same versions in another order make two values
      // unequal.
      return LoadedRuntimes.SequenceEqual(other.LoadedRuntimes);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        // With one field, the result is 0 * 31 plus the list's hash, which is the list's hash
        // itself.
        hash = hash * 31 + JetBrains.Util.CollectionUtil.GetHashCode(LoadedRuntimes);
        return hash;
      }
    }

    public void Print(PrettyPrinter printer)
    {
      printer.Println("RuntimeInfo (");
      using (printer.IndentCookie())
      {
        printer.Print("loadedRuntimes = "); LoadedRuntimes.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }

    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
  }
}
