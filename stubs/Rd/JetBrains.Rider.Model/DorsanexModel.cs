// Stand-in for the IDE front end's protocol model of the allocation analysis (JetBrains.Rider.Model.DorsanexModel,
// PrepareForRunRequest, PrepareForRunResult, DetachSessionRequest, StatusBarState, StacktraceRequest,
// GetDorsanexModel): an extension of the solution's model, bound on both ends of the protocol replacement. The
// front end switches the analysis on and off (SetEnabled) and sees whether it is (Enabled); before a run it calls
// PrepareForRun and after it fires DetachSession; the back end shows its state in the status bar (StatusBarState),
// asks for its tool window and for a stack trace to be shown. The tabs of the tool window hold the back end's
// controls; they are not carried to the other end.
using System.Collections.Generic;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Tasks;
using JetBrains.Rider.Model.UIAutomation;

namespace JetBrains.Rider.Model
{
  public class DorsanexModel : RdExtBase
  {
    private readonly RdProperty<bool> myEnabled = new RdProperty<bool>(Serializers.ReadBool, Serializers.WriteBool);
    private readonly RdSignal<bool> mySetEnabled = new RdSignal<bool>(Serializers.ReadBool, Serializers.WriteBool);
    private readonly RdCall<PrepareForRunRequest, PrepareForRunResult> myPrepareForRun =
      new RdCall<PrepareForRunRequest, PrepareForRunResult>(PrepareForRunRequest.Read, PrepareForRunRequest.Write, PrepareForRunResult.Read, PrepareForRunResult.Write);
    private readonly RdSignal<DetachSessionRequest> myDetachSession = new RdSignal<DetachSessionRequest>(DetachSessionRequest.Read, DetachSessionRequest.Write);
    private readonly RdProperty<StatusBarState> myStatusBarState = new RdProperty<StatusBarState>(Model.StatusBarState.Read, Model.StatusBarState.Write);
    private readonly RdSignal<bool> myActivateToolWindow = new RdSignal<bool>(Serializers.ReadBool, Serializers.WriteBool);
    private readonly RdSignal<StacktraceRequest> myShowStacktrace = new RdSignal<StacktraceRequest>(StacktraceRequest.Read, StacktraceRequest.Write);

    public DorsanexModel(Lifetime lifetime, IProtocol protocol, string name)
    {
      BindableChildren.Add(new KeyValuePair<string, object>("enabled", myEnabled));
      BindableChildren.Add(new KeyValuePair<string, object>("setEnabled", mySetEnabled));
      BindableChildren.Add(new KeyValuePair<string, object>("prepareForRun", myPrepareForRun));
      BindableChildren.Add(new KeyValuePair<string, object>("detachSession", myDetachSession));
      BindableChildren.Add(new KeyValuePair<string, object>("statusBarState", myStatusBarState));
      BindableChildren.Add(new KeyValuePair<string, object>("activateToolWindow", myActivateToolWindow));
      BindableChildren.Add(new KeyValuePair<string, object>("showStacktrace", myShowStacktrace));
      BindTopLevel(lifetime, protocol, name);
    }

    public IViewableProperty<bool> Enabled => myEnabled;
    public ISignal<bool> SetEnabled => mySetEnabled;
    public RdCall<PrepareForRunRequest, PrepareForRunResult> PrepareForRun => myPrepareForRun;
    public ISignal<DetachSessionRequest> DetachSession => myDetachSession;
    public IViewableProperty<StatusBarState> StatusBarState => myStatusBarState;
    public IViewableProperty<BeControl> MemoryTab { get; } = new ViewableProperty<BeControl>();
    public IViewableProperty<BeControl> ThresholdsTab { get; } = new ViewableProperty<BeControl>();

    /// <summary>The front end's end of ShowStacktrace below.</summary>
    public ISource<StacktraceRequest> StacktraceRequests => myShowStacktrace;

    public void ActivateToolWindow(bool focus) => myActivateToolWindow.Fire(focus);
    public void ShowStacktrace(StacktraceRequest request) => myShowStacktrace.Fire(request);
  }

  public class PrepareForRunRequest
  {
    public PrepareForRunRequest(string buildConfigurationId)
    {
      BuildConfigurationId = buildConfigurationId;
    }

    public string BuildConfigurationId { get; }

    public static readonly CtxReadDelegate<PrepareForRunRequest> Read = (ctx, reader) => new PrepareForRunRequest(reader.ReadString());
    public static readonly CtxWriteDelegate<PrepareForRunRequest> Write = (ctx, writer, value) => writer.Write(value.BuildConfigurationId);
  }

  /// <summary>The session started for the run: the run's process streams into the file of the handle, owned by the
  /// process of the pid, and leaves the analysis when the named event is set.</summary>
  public class PrepareForRunResult
  {
    public PrepareForRunResult(int sessionId, long handle, int pid, string detachEventName)
    {
      SessionId = sessionId;
      Handle = handle;
      Pid = pid;
      DetachEventName = detachEventName;
    }

    public int SessionId { get; }
    public long Handle { get; }
    public int Pid { get; }
    public string DetachEventName { get; }

    public static readonly CtxReadDelegate<PrepareForRunResult> Read = (ctx, reader) =>
      new PrepareForRunResult(reader.ReadInt(), reader.ReadLong(), reader.ReadInt(), reader.ReadString());

    public static readonly CtxWriteDelegate<PrepareForRunResult> Write = (ctx, writer, value) =>
    {
      writer.Write(value.SessionId);
      writer.Write(value.Handle);
      writer.Write(value.Pid);
      writer.Write(value.DetachEventName);
    };
  }

  public class DetachSessionRequest
  {
    public DetachSessionRequest(string buildConfigurationId, int sessionId)
    {
      BuildConfigurationId = buildConfigurationId;
      SessionId = sessionId;
    }

    public string BuildConfigurationId { get; }
    public int SessionId { get; }

    public static readonly CtxReadDelegate<DetachSessionRequest> Read = (ctx, reader) => new DetachSessionRequest(reader.ReadString(), reader.ReadInt());

    public static readonly CtxWriteDelegate<DetachSessionRequest> Write = (ctx, writer, value) =>
    {
      writer.Write(value.BuildConfigurationId);
      writer.Write(value.SessionId);
    };
  }

  /// <summary>The status bar's indicator: its icons (several animate), tooltip and number of issues.</summary>
  public class StatusBarState
  {
    public StatusBarState(List<IconModel> icons, string tooltip, int issuesCount)
    {
      Icons = icons;
      Tooltip = tooltip;
      IssuesCount = issuesCount;
    }

    public List<IconModel> Icons { get; }
    public string Tooltip { get; }
    public int IssuesCount { get; }

    private static readonly CtxReadDelegate<List<IconModel>> ReadIcons = SerializersEx.List<IconModel>((ctx, reader) => new IconModel(reader.ReadString()));
    private static readonly CtxWriteDelegate<List<IconModel>> WriteIcons = SerializersEx.List<IconModel>((ctx, writer, value) => writer.Write(value.Name));

    public static readonly CtxReadDelegate<StatusBarState> Read = (ctx, reader) => new StatusBarState(ReadIcons(ctx, reader), reader.ReadString(), reader.ReadInt());

    public static readonly CtxWriteDelegate<StatusBarState> Write = (ctx, writer, value) =>
    {
      WriteIcons(ctx, writer, value.Icons);
      writer.Write(value.Tooltip);
      writer.Write(value.IssuesCount);
    };

    public override string ToString() => $"{Tooltip} [{string.Join(", ", Icons)}]";
  }

  public class StacktraceRequest
  {
    public StacktraceRequest(string typeName, string stacktrace)
    {
      TypeName = typeName;
      Stacktrace = stacktrace;
    }

    public string TypeName { get; }
    public string Stacktrace { get; }

    public static readonly CtxReadDelegate<StacktraceRequest> Read = (ctx, reader) => new StacktraceRequest(reader.ReadString(), reader.ReadString());

    public static readonly CtxWriteDelegate<StacktraceRequest> Write = (ctx, writer, value) =>
    {
      writer.Write(value.TypeName);
      writer.Write(value.Stacktrace);
    };
  }

  public static class DorsanexModelEx
  {
    public static DorsanexModel GetDorsanexModel(this Solution solution) =>
      solution.GetOrCreateExtension(nameof(DorsanexModel), (lifetime, protocol, name) => new DorsanexModel(lifetime, protocol, name));
  }
}
