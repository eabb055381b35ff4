/*
 * Declares the Rd protocol model for listing processes. DebuggerProcessAgentModel is an ext with
 * two bindable children: traceCategories, a property holding a list of strings, and
 * calculateProcesses, an endpoint that takes a bool and answers with a CalculateProcessesResult.
 * The public constructor registers the serializers of the types that travel in polymorphic slots
 * and then binds the model at top level. The children join BindableChildren in the private
 * constructor, so they bind along with the model. CalculateProcessesResult wraps a list of
 * RdProcessInfoBase, with equality by sequence and pretty-printing, and PlatformKind is sent as a
 * registered enum.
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

namespace JetBrains.Platform.DebuggerAgent.Model
{
  /// <summary>
  /// <p>The worker's end of the attach-to-process protocol: the IDE sets the log categories to trace and calls
  /// calculateProcesses; the worker answers with every process it can see.</p>
  /// </summary>
  public class DebuggerProcessAgentModel : RdExtBase
  {
    [NotNull] private readonly RdProperty<List<string>> _TraceCategories;
    [NotNull] private readonly RdEndpoint<bool, CalculateProcessesResult> _CalculateProcesses;

    [NotNull] public IViewableProperty<List<string>> TraceCategories { get { return _TraceCategories; } }
    [NotNull] public IRdEndpoint<bool, CalculateProcessesResult> CalculateProcesses { get { return _CalculateProcesses; } }

    private DebuggerProcessAgentModel([NotNull] RdProperty<List<string>> traceCategories, [NotNull] RdEndpoint<bool, CalculateProcessesResult> calculateProcesses)
    {
      // Both children are required; a null one throws before anything is stored.
      if (traceCategories == null) throw new ArgumentNullException("traceCategories");
      if (calculateProcesses == null) throw new ArgumentNullException("calculateProcesses");
      _TraceCategories = traceCategories;
      _CalculateProcesses = calculateProcesses;
      _TraceCategories.OptimizeNested = true;
      _CalculateProcesses.Async = true;

      // The names are the keys under which each child binds, so both ends of the protocol must use
      // the same ones.
      BindableChildren.Add(new KeyValuePair<string, object>("traceCategories", _TraceCategories));
      BindableChildren.Add(new KeyValuePair<string, object>("calculateProcesses", _CalculateProcesses));
    }

    /// <summary>
    /// Builds the children with their serializers: the string list through ReadStringList and
    /// WriteStringList, the request as a bool, and the answer through CalculateProcessesResult's
    /// Read and Write.
    /// </summary>
    private DebuggerProcessAgentModel() : this(
      new RdProperty<List<string>>(ReadStringList, WriteStringList),
      new RdEndpoint<bool, CalculateProcessesResult>(Serializers.ReadBool, Serializers.WriteBool, CalculateProcessesResult.Read, CalculateProcessesResult.Write)
      ) {}

    public DebuggerProcessAgentModel(Lifetime lifetime, IProtocol protocol) : this()
    {
      // Registration comes before BindTopLevel, so the polymorphic types are known by the time
      // bound children read values.
      Register(protocol.Serializers);
      BindTopLevel(lifetime, protocol, "DebuggerProcessAgentModel");
    }

    /// <summary>
    /// <p>The kinds that travel in polymorphic slots (process infos, runtimes) are read by the type id they are
    /// registered under.</p>
    /// </summary>
    private static void Register(ISerializers serializers)
    {
      serializers.RegisterEnum<PlatformKind>();
      serializers.Register<GenericProcessInfo>(GenericProcessInfo.Read, GenericProcessInfo.Write);
      serializers.Register<WindowsProcessInfo>(WindowsProcessInfo.Read, WindowsProcessInfo.Write);
      serializers.Register<InaccessibleProcessInfo>(InaccessibleProcessInfo.Read, InaccessibleProcessInfo.Write);
      serializers.Register<DesktopClrRuntime>(DesktopClrRuntime.Read, DesktopClrRuntime.Write);
      serializers.Register<GenericCoreClrRuntime>(GenericCoreClrRuntime.Read, GenericCoreClrRuntime.Write);
      serializers.Register<UwpCoreClrRuntime>(UwpCoreClrRuntime.Read, UwpCoreClrRuntime.Write);
      serializers.Register<CalculateProcessesResult>(CalculateProcessesResult.Read, CalculateProcessesResult.Write);
    }

    /// <summary>
    /// The list serializer is composed from the string serializer: each element is read or written
    /// as a string.
    /// </summary>
    public static CtxReadDelegate<List<string>> ReadStringList = SerializersEx.List<string>(Serializers.ReadString);
    public static CtxWriteDelegate<List<string>> WriteStringList = SerializersEx.List<string>(Serializers.WriteString);

    public override void Print(PrettyPrinter printer)
    {
      printer.Println("DebuggerProcessAgentModel (");
      using (printer.IndentCookie())
      {
        printer.Print("traceCategories = "); _TraceCategories.PrintEx(printer); printer.Println();
        printer.Print("calculateProcesses = "); _CalculateProcesses.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }

    public override string ToString()
    {
      // Uses the same Print as pretty-printing but puts everything on one line.
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
  }


  /// <summary>
  /// <p>The answer to calculateProcesses: one entry per process.</p>
  /// </summary>
  public class CalculateProcessesResult : IPrintable, IEquatable<CalculateProcessesResult>
  {
    [NotNull] public List<RdProcessInfoBase> Processes { get; private set; }

    public CalculateProcessesResult([NotNull] List<RdProcessInfoBase> processes)
    {
      // A null list throws; an empty list is a valid answer with no processes.
      if (processes == null) throw new ArgumentNullException("processes");
      Processes = processes;
    }

    public void Deconstruct([NotNull] out List<RdProcessInfoBase> processes)
    {
      processes = Processes;
    }

    /// <summary>
    /// Reads the process list and wraps it; the lambda reads ReadRdProcessInfoBaseList when it is
    /// called, so that field, declared further down, is already set.
    /// </summary>
    public static CtxReadDelegate<CalculateProcessesResult> Read = (ctx, reader) =>
    {
      var processes = ReadRdProcessInfoBaseList(ctx, reader);
      var _result = new CalculateProcessesResult(processes);
      return _result;
    };
    public static CtxReadDelegate<List<RdProcessInfoBase>> ReadRdProcessInfoBaseList = SerializersEx.List<RdProcessInfoBase>(RdProcessInfoBase.Read);

    public static CtxWriteDelegate<CalculateProcessesResult> Write = (ctx, writer, value) =>
    {
      WriteRdProcessInfoBaseList(ctx, writer, value.Processes);
    };
    public static CtxWriteDelegate<List<RdProcessInfoBase>> WriteRdProcessInfoBaseList = SerializersEx.List<RdProcessInfoBase>(RdProcessInfoBase.Write);

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      // Exact type match, so an instance of a subclass never equals one of this class.
      if (obj.GetType() != GetType()) return false;
      return Equals((CalculateProcessesResult) obj);
    }

    public bool Equals(CalculateProcessesResult other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // Order matters: the same processes in a different order are unequal, and elements compare
      // by their own Equals.
      return Processes.SequenceEqual(other.Processes);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        // With hash starting at 0, the result is simply the list's hash; for example, a list hash
        // of 7 gives 0 * 31 + 7 = 7.
        hash = hash * 31 + JetBrains.Util.CollectionUtil.GetHashCode(Processes);
        return hash;
      }
    }

    public void Print(PrettyPrinter printer)
    {
      printer.Println("CalculateProcessesResult (");
      using (printer.IndentCookie())
      {
        printer.Print("processes = "); Processes.PrintEx(printer); printer.Println();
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
  /// <p>The bitness of a Windows process; Unknown where it can't be read.</p>
  /// </summary>
  public enum PlatformKind
  {
    /// <summary>
    /// First member, so it is the default value, 0.
    /// </summary>
    Unknown,
    X86,
    X64
  }
}
