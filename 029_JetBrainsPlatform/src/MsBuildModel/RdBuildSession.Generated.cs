/*
 * Defines one build session as a group of remote members hung on a Session base: a
 * request/response endpoint that starts a build, signals for output, unexpected exceptions and
 * per-project realtime events, an endpoint that runs a copy task and returns a bool, and a
 * shutdown signal passed to the base. Two plain values, a session context and a toolset context,
 * travel alongside. The public constructor creates fresh members, and Read rebuilds them from a
 * stream through the private constructor. Init and Identify visit the seven remote members in one
 * order, and Read and Write keep their own matching sequence of all nine.
 */
using System;
using JetBrains.Annotations;
using JetBrains.DataFlow;
using JetBrains.Util;
using JetBrains.Platform;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Tasks;
using JetBrains.Platform.RdFramework.Util;

namespace JetBrains.Platform.MsBuildModel {
/// <summary>
/// Context and ToolsetContext are plain data. Only the endpoints and signals take part in Init and
/// Identify.
/// </summary>
public class RdBuildSession : Session {
  [NotNull] public RdBuildSessionContext Context {get; private set; }
  [NotNull] private readonly RdEndpoint<RdBuildRequest, RdBuildResult> _BeginBuild;
  /// <summary>
  /// Takes an RdBuildRequest and answers with an RdBuildResult, using those types' Read and Write
  /// delegates.
  /// </summary>
  [NotNull] public RdEndpoint<RdBuildRequest, RdBuildResult> BeginBuild{get {return _BeginBuild; } }
  [NotNull] private readonly RdSignal<RdOutputMessage> _Output;
  /// <summary>
  /// Callers see only the ISource view of the signal, while the owning RdSignal stays private and
  /// is used directly by Init, Identify, Print and Write.
  /// </summary>
  [NotNull] public ISource<RdOutputMessage> Output{get {return _Output; } }
  [NotNull] private readonly RdSignal<string> _UnexpectedException;
  [NotNull] public ISource<string> UnexpectedException{get {return _UnexpectedException; } }
  [NotNull] private readonly RdSignal<RdBuildEventForProject> _RealtimeEvents;
  [NotNull] public ISource<RdBuildEventForProject> RealtimeEvents{get {return _RealtimeEvents; } }
  [NotNull] private readonly RdSignal<RdOutputEventForProject> _RealtimeOutputEvents;
  [NotNull] public ISource<RdOutputEventForProject> RealtimeOutputEvents{get {return _RealtimeOutputEvents; } }
  [NotNull] public ToolsetContext ToolsetContext {get; private set; }
  [NotNull] private readonly RdEndpoint<RdCopyTaskContext, bool> _ExecuteCopyTask;
  /// <summary>
  /// Takes an RdCopyTaskContext and answers with a bool, serialized with the built-in bool reader
  /// and writer.
  /// </summary>
  [NotNull] public RdEndpoint<RdCopyTaskContext, bool> ExecuteCopyTask{get {return _ExecuteCopyTask; } }
  /// <summary>
  /// Used by Read to wrap members decoded from the stream. The public constructor routes through it
  /// with freshly created members.
  /// </summary>
  private RdBuildSession (
    [NotNull] RdBuildSessionContext context,
    [NotNull] RdEndpoint<RdBuildRequest, RdBuildResult> beginBuild,
    [NotNull] RdSignal<RdOutputMessage> output,
    [NotNull] RdSignal<string> unexpectedException,
    [NotNull] RdSignal<RdBuildEventForProject> realtimeEvents,
    [NotNull] RdSignal<RdOutputEventForProject> realtimeOutputEvents,
    [NotNull] ToolsetContext toolsetContext,
    [NotNull] RdEndpoint<RdCopyTaskContext, bool> executeCopyTask,
    [NotNull] RdVoidSignal shutdown
  ) : base(shutdown) {
    // Every member except shutdown is checked here, so the same checks guard both construction
    // paths.
    if (context == null) throw new System.ArgumentNullException("context");
    if (beginBuild == null) throw new System.ArgumentNullException("beginBuild");
    if (output == null) throw new System.ArgumentNullException("output");
    if (unexpectedException == null) throw new System.ArgumentNullException("unexpectedException");
    if (realtimeEvents == null) throw new System.ArgumentNullException("realtimeEvents");
    if (realtimeOutputEvents == null) throw new System.ArgumentNullException("realtimeOutputEvents");
    if (toolsetContext == null) throw new System.ArgumentNullException("toolsetContext");
    if (executeCopyTask == null) throw new System.ArgumentNullException("executeCopyTask");
    Context = context;
    _BeginBuild = beginBuild;
    _Output = output;
    _UnexpectedException = unexpectedException;
    _RealtimeEvents = realtimeEvents;
    _RealtimeOutputEvents = realtimeOutputEvents;
    ToolsetContext = toolsetContext;
    _ExecuteCopyTask = executeCopyTask;
  }
  /// <summary>
  /// Each new endpoint or signal gets the reader/writer pair for its payload types. The arguments
  /// follow the private constructor's parameter order.
  /// </summary>
  public RdBuildSession(
    [NotNull] RdBuildSessionContext context,
    [NotNull] ToolsetContext toolsetContext
  ) : this(
    context,
    new RdEndpoint<RdBuildRequest, RdBuildResult>(RdBuildRequest.Read, RdBuildRequest.Write, RdBuildResult.Read, RdBuildResult.Write),
    new RdSignal<RdOutputMessage>(RdOutputMessage.Read, RdOutputMessage.Write),
    new RdSignal<string>(Serializers.ReadString, Serializers.WriteString),
    new RdSignal<RdBuildEventForProject>(RdBuildEventForProject.Read, RdBuildEventForProject.Write),
    new RdSignal<RdOutputEventForProject>(RdOutputEventForProject.Read, RdOutputEventForProject.Write),
    toolsetContext,
    new RdEndpoint<RdCopyTaskContext, bool>(RdCopyTaskContext.Read, RdCopyTaskContext.Write, Serializers.ReadBool, Serializers.WriteBool),
    new RdVoidSignal()
  ) {}
  
  
  /// <summary>
  /// Binds each remote member to the session under the given lifetime, using the same name strings
  /// that Print shows.
  /// </summary>
  protected override void Init(Lifetime lifetime) {
    _BeginBuild.BindEx(lifetime, this, "beginBuild");
    _Output.BindEx(lifetime, this, "output");
    _UnexpectedException.BindEx(lifetime, this, "unexpectedException");
    _RealtimeEvents.BindEx(lifetime, this, "realtimeEvents");
    _RealtimeOutputEvents.BindEx(lifetime, this, "realtimeOutputEvents");
    _ExecuteCopyTask.BindEx(lifetime, this, "executeCopyTask");
    _Shutdown.BindEx(lifetime, this, "shutdown");
  }
  
  /// <summary>
  /// Visits the same seven members as Init, in the same order.
  /// </summary>
  public override void Identify(IIdentities ids) {
    _BeginBuild.IdentifyEx(ids);
    _Output.IdentifyEx(ids);
    _UnexpectedException.IdentifyEx(ids);
    _RealtimeEvents.IdentifyEx(ids);
    _RealtimeOutputEvents.IdentifyEx(ids);
    _ExecuteCopyTask.IdentifyEx(ids);
    _Shutdown.IdentifyEx(ids);
    
  }
  public override void Print(PrettyPrinter printer) {
    printer.Println("RdBuildSession (");
    using(printer.IndentCookie()){
      printer.Print("context = "); Context.PrintEx(printer); printer.Println();
      printer.Print("beginBuild = "); _BeginBuild.PrintEx(printer); printer.Println();
      printer.Print("output = "); _Output.PrintEx(printer); printer.Println();
      printer.Print("unexpectedException = "); _UnexpectedException.PrintEx(printer); printer.Println();
      printer.Print("realtimeEvents = "); _RealtimeEvents.PrintEx(printer); printer.Println();
      printer.Print("realtimeOutputEvents = "); _RealtimeOutputEvents.PrintEx(printer); printer.Println();
      printer.Print("toolsetContext = "); ToolsetContext.PrintEx(printer); printer.Println();
      printer.Print("executeCopyTask = "); _ExecuteCopyTask.PrintEx(printer); printer.Println();
      printer.Print("shutdown = "); _Shutdown.PrintEx(printer); printer.Println();
    }
    printer.Print(")");
  }
  /// <summary>
  /// Renders Print's output through a SingleLinePrettyPrinter.
  /// </summary>
  public override string ToString() {
    var printer = new SingleLinePrettyPrinter();
    Print(printer);
    return printer.ToString();
  }
  
  //---------------- serializer -------------
  public static CtxReadDelegate<RdBuildSession> Read = (ctx, reader) => {
    var context = RdBuildSessionContext.Read(ctx, reader);
    var beginBuild = RdEndpoint<RdBuildRequest, RdBuildResult>.Read(ctx, reader, RdBuildRequest.Read, RdBuildRequest.Write, RdBuildResult.Read, RdBuildResult.Write);
    var output = RdSignal<RdOutputMessage>.Read(ctx, reader, RdOutputMessage.Read, RdOutputMessage.Write);
    var unexpectedException = RdSignal<string>.Read(ctx, reader, Serializers.ReadString, Serializers.WriteString);
    var realtimeEvents = RdSignal<RdBuildEventForProject>.Read(ctx, reader, RdBuildEventForProject.Read, RdBuildEventForProject.Write);
    var realtimeOutputEvents = RdSignal<RdOutputEventForProject>.Read(ctx, reader, RdOutputEventForProject.Read, RdOutputEventForProject.Write);
    var toolsetContext = ToolsetContext.Read(ctx, reader);
    var executeCopyTask = RdEndpoint<RdCopyTaskContext, bool>.Read(ctx, reader, RdCopyTaskContext.Read, RdCopyTaskContext.Write, Serializers.ReadBool, Serializers.WriteBool);
    // Shutdown comes last in the stream and reaches the base class through the private
    // constructor.
    var shutdown = RdVoidSignal.Read(ctx, reader);
    return new RdBuildSession(context, beginBuild, output, unexpectedException, realtimeEvents, realtimeOutputEvents, toolsetContext, executeCopyTask, shutdown);
  };
  
  /// <summary>
  /// Writes the private fields directly rather than the ISource properties, because the RdSignal
  /// Write overloads need the concrete signal objects.
  /// </summary>
  public static CtxWriteDelegate<RdBuildSession> Write = (ctx, writer, value) => {
    RdBuildSessionContext.Write(ctx, writer, value.Context);
    RdEndpoint<RdBuildRequest, RdBuildResult>.Write(ctx, writer, value._BeginBuild);
    RdSignal<RdOutputMessage>.Write(ctx, writer, value._Output);
    RdSignal<string>.Write(ctx, writer, value._UnexpectedException);
    RdSignal<RdBuildEventForProject>.Write(ctx, writer, value._RealtimeEvents);
    RdSignal<RdOutputEventForProject>.Write(ctx, writer, value._RealtimeOutputEvents);
    ToolsetContext.Write(ctx, writer, value.ToolsetContext);
    RdEndpoint<RdCopyTaskContext, bool>.Write(ctx, writer, value._ExecuteCopyTask);
    RdVoidSignal.Write(ctx, writer, value._Shutdown);
  };
}
}
