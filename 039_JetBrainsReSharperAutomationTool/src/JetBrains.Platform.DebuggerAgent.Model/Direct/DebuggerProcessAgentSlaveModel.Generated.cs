/*
 * Builds the calling end of a two-member protocol extension: a synced property holding a list of
 * trace category names, and a call that sends a process id as an int and waits for a RuntimeInfo
 * in return. The public constructor creates both members through the private constructor chain. It
 * then registers RuntimeInfo's serializers with the protocol and binds the model at top level
 * under the name "DebuggerProcessAgentSlaveModel". The reversed model binds under that same name
 * with the same member keys, which is how the two ends pair up.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using JetBrains.Platform.DebuggerAgent.Model.Reversed;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Tasks;
using JetBrains.Rd.Util;

namespace JetBrains.Platform.DebuggerAgent.Model.Direct
{
  /// <summary>
  /// <p>The worker's end of the helper protocol (the 32-bit helper has the reversed end): it sets the log
  /// categories to trace and asks the helper for the runtimes loaded into a process. The answer is the reversed
  /// end's RuntimeInfo.</p>
  /// </summary>
  public class DebuggerProcessAgentSlaveModel : RdExtBase
  {
    [NotNull] private readonly RdProperty<List<string>> _TraceCategories;
    [NotNull] private readonly RdCall<int, RuntimeInfo> _CalculateRuntimes;

    [NotNull] public IViewableProperty<List<string>> TraceCategories { get { return _TraceCategories; } }
    [NotNull] public IRdCall<int, RuntimeInfo> CalculateRuntimes { get { return _CalculateRuntimes; } }

    private DebuggerProcessAgentSlaveModel([NotNull] RdProperty<List<string>> traceCategories, [NotNull] RdCall<int, RuntimeInfo> calculateRuntimes)
    {
      if (traceCategories == null) throw new ArgumentNullException("traceCategories");
      if (calculateRuntimes == null) throw new ArgumentNullException("calculateRuntimes");
      _TraceCategories = traceCategories;
      _CalculateRuntimes = calculateRuntimes;
      // Both ends set OptimizeNested on the trace-category property, so the two properties are
      // configured alike.
      _TraceCategories.OptimizeNested = true;

      // Members bind under these keys, and the reversed end uses the same ones; renaming a key on
      // one end only would leave that member without a partner.
      BindableChildren.Add(new KeyValuePair<string, object>("traceCategories", _TraceCategories));
      BindableChildren.Add(new KeyValuePair<string, object>("calculateRuntimes", _CalculateRuntimes));
    }

    /// <summary>
    /// Wire formats are fixed here: the call writes its int argument and reads the answer with
    /// RuntimeInfo.Read, the mirror of the endpoint on the reversed end.
    /// </summary>
    private DebuggerProcessAgentSlaveModel() : this(
      new RdProperty<List<string>>(ReadStringList, WriteStringList),
      new RdCall<int, RuntimeInfo>(Serializers.ReadInt, Serializers.WriteInt, RuntimeInfo.Read, RuntimeInfo.Write)
      ) {}

    public DebuggerProcessAgentSlaveModel(Lifetime lifetime, IProtocol protocol) : this()
    {
      // Registering comes before BindTopLevel, so the protocol already knows RuntimeInfo when the
      // model starts binding.
      Register(protocol.Serializers);
      BindTopLevel(lifetime, protocol, "DebuggerProcessAgentSlaveModel");
    }

    private static void Register(ISerializers serializers)
    {
      serializers.Register<RuntimeInfo>(RuntimeInfo.Read, RuntimeInfo.Write);
    }

    /// <summary>
    /// List serializers built from the string serializers; the trace-category property uses this
    /// pair for its value.
    /// </summary>
    public static CtxReadDelegate<List<string>> ReadStringList = SerializersEx.List<string>(Serializers.ReadString);
    public static CtxWriteDelegate<List<string>> WriteStringList = SerializersEx.List<string>(Serializers.WriteString);

    /// <summary>
    /// Prints the model as a block with each member on its own indented line; ToString passes a
    /// single-line printer to get the same content as one string.
    /// </summary>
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
}
