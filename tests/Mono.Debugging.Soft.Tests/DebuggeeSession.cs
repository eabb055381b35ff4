/*
 * Runs a real debuggee under Mono's soft debugger for the tests. The target program is compiled
 * once per test process with mcs. The session is resolved from an Autofac scope that holds the
 * session components. The debugger's stop and exit events are queued so tests can wait for them
 * one at a time. Tests add breakpoints by markers in the target source, start or attach, then call
 * Wait with the event type they expect and read the top frame.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Autofac;
using Debugger.Common.CallStacks;
using JetBrains.Metadata.Debug;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Autofac.AssembliesProviders;
using Mono.Debugging.Client;
using Mono.Debugging.Client.CallStacks;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Client.Events;
using Mono.Debugging.Evaluation.TypeResolution;
using Mono.Debugging.ExternalProviders;
using Xunit;

namespace Mono.Debugging.Soft.Tests
{
  /// <summary>
  /// A session of the soft debugger composed as the IDE composes it, debugging Debuggee/Target.cs (compiled once by
  /// mcs, with .mdb symbols) under Mono's agent on a free port of this machine (SOFT_DEBUGGER_TEST_HOST, else localhost).
  /// </summary>
  public sealed class DebuggeeSession : IDisposable
  {
    /// <summary>
    /// Lazy, so the target is built on first use of TargetPath or SourceFile and shared by all
    /// sessions of the process.
    /// </summary>
    private static readonly Lazy<string> ourTarget = new Lazy<string>(BuildTarget);
    /// <summary>
    /// Filled by the TargetEvent handler on the debugger's threads and drained by Wait; only stop
    /// events and the exit event are queued.
    /// </summary>
    private readonly BlockingCollection<TargetEventArgs> myStops = new BlockingCollection<TargetEventArgs>();
    private readonly IContainer myContainer;
    private readonly ILifetimeScope myScope;

    public DebuggeeSession()
    {
      // Collects the assemblies the session components are taken from, starting from the assembly
      // of SoftDebuggerSession.
      var assemblies = new CachedAssembliesProvider(new MarkedAssembliesProvider(typeof(SoftDebuggerSession).Assembly, Logger.GetLogger("test"))).GetAssemblies();
      var builder = new ContainerBuilder();
      builder.RegisterModule(JetLoggingModule.Instance);
      builder.RegisterModule(new JetLifetimeModule());
      myContainer = builder.Build();
      // The child scope adds the session components and one Host object, registered as all three
      // interfaces the session asks for.
      myScope = myContainer.BeginLifetimeScope(b =>
      {
        b.RegisterModule(JetLoggingModule.Instance);
        b.RegisterModule(new SessionComponentsModule(SoftDebuggerType.Instance, assemblies));
        b.RegisterInstance(new Host()).As<IOutputAssembliesProvider>().As<IExternalTypeResolver>().As<ITypeDebugInfoProvider>();
      });
      Session = myScope.Resolve<SoftDebuggerSession>();
      Session.TargetEvent += (sender, e) =>
      {
        if (e.IsStopEvent || e.Type == TargetEventType.TargetExited)
          myStops.Add(e);
      };
    }

    public SoftDebuggerSession Session { get; }
    public static string SourceFile => Path.Combine(Path.GetDirectoryName(ourTarget.Value), "Target.cs");
    public static string TargetPath => ourTarget.Value;
    public IEvaluationOptions Options => Session.EvaluationOptions;

    /// <summary>
    /// One-based number of the first source line containing "// " and the marker. A marker that is
    /// not found gives 0, since FindIndex returns -1.
    /// </summary>
    public static int Line(string marker) => Array.FindIndex(File.ReadAllLines(SourceFile), x => x.Contains("// " + marker)) + 1;

    public void AddBreakpoint(string marker) =>
      Session.BreakpointsManager.AddBreakpoint(Lifetime.Eternal, Session.PathResolutionManager.CreateUserPathFrom(SourceFile), Line(marker), 1, true, false, null, null);

    /// <summary>The session starts the debuggee under the agent.</summary>
    public void Start(DebuggerSessionOptions options = null) =>
      Session.Run(new SoftDebuggerStartInfo(FreeEndPoint()) {Command = TargetPath}, options ?? new DebuggerSessionOptions {ProjectAssembliesOnly = false});

    /// <summary>The debuggee is started with its agent listening, and the session connects to it.</summary>
    public void StartAndAttach()
    {
      // The agent listens as the server and suspends the debuggee until the session attaches. The
      // debuggee runs under the same runtime executable as this test process.
      var endPoint = FreeEndPoint();
      var agent = $"--debugger-agent=transport=dt_socket,address={endPoint.Address}:{endPoint.Port},server=y,suspend=y";
      var process = Process.Start(new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, $"--debug {agent} \"{TargetPath}\"") {UseShellExecute = false});
      Session.AttachToProcess(new SoftDebuggerProcessInfo(endPoint, process.Id, "Target"), new DebuggerSessionOptions {ProjectAssembliesOnly = false});
    }

    /// <summary>
    /// Binding port 0 on the host's first IPv4 address lets the system pick a free port. Listening
    /// then stops so the debuggee's agent can take that port.
    /// </summary>
    private static IPEndPoint FreeEndPoint()
    {
      var host = Environment.GetEnvironmentVariable("SOFT_DEBUGGER_TEST_HOST") ?? "localhost";
      var listener = new TcpListener(Dns.GetHostAddresses(host).First(x => x.AddressFamily == AddressFamily.InterNetwork), 0);
      listener.Start();
      var endPoint = (IPEndPoint) listener.LocalEndpoint;
      listener.Stop();
      return endPoint;
    }

    public TargetEventArgs Wait(TargetEventType expected)
    {
      // Takes the next queued event, waiting up to 60 seconds. It fails if none arrives or if the
      // event's type differs from the expected one.
      Assert.True(myStops.TryTake(out var stop, TimeSpan.FromSeconds(60)), "The debuggee did not stop: expected " + expected);
      Assert.Equal(expected, stop.Type);
      return stop;
    }

    public IStackFrame TopFrame => Session.ActiveThread.CallStack.TopFrame;
    public int TopLine => TopFrame.Properties.SourceLocation.Line;
    public string TopMethod => TopFrame.Properties.MethodName;

    public void Dispose()
    {
      // Exit is requested only while the debuggee has not exited and the session is still
      // connected; the scope and container are released either way.
      if (!Session.HasExited && Session.IsConnected)
        Session.Exit();
      myScope.Dispose();
      myContainer.Dispose();
    }

    private static string BuildTarget()
    {
      // The directory is named by the test process id, so separate test processes build into
      // separate places.
      var directory = Path.Combine(Path.GetTempPath(), "soft-debugger-tests-" + Process.GetCurrentProcess().Id);
      Directory.CreateDirectory(directory);
      var source = Path.Combine(directory, "Target.cs");
      File.Copy(Path.Combine(Path.GetDirectoryName(typeof(DebuggeeSession).Assembly.Location), "Debuggee", "Target.cs"), source, true);
      var output = Path.Combine(directory, "Target.exe");
      // -debug makes mcs write the .mdb symbols that the check below requires. Standard output is
      // read to the end before waiting, so a full pipe cannot stall mcs.
      var mcs = Process.Start(new ProcessStartInfo("mcs", $"-debug -out:\"{output}\" \"{source}\"") {UseShellExecute = false, RedirectStandardOutput = true});
      mcs.StandardOutput.ReadToEnd();
      mcs.WaitForExit();
      Assert.True(mcs.ExitCode == 0 && File.Exists(output + ".mdb"), "mcs could not build the debuggee");
      return output;
    }

    /// <summary>The IDE's parts the session asks for (host stand-in): no project outputs, type names or decompiled sources.</summary>
    private sealed class Host : IOutputAssembliesProvider, IExternalTypeResolver, ITypeDebugInfoProvider
    {
      /// <summary>
      /// Every answer is empty or null, so the session gets no project outputs, no resolved type
      /// names and no extra debug data.
      /// </summary>
      public Task<IOutputAssembliesInfo> GetOutputAssemblies() => Task.FromResult<IOutputAssembliesInfo>(OutputAssembliesInfo.EmptyInstance);
      public Task<IOutputAssembliesInfo> GetOutputAssemblies(TimeSpan timeout) => GetOutputAssemblies();
      public IOutputAssembliesInfo CachedOutputAssembliesInfo => OutputAssembliesInfo.EmptyInstance;
      public string ResolveType(string identifier, SourceLocation location) => null;
      public Task<ExtendedDebugData> GetTypeDebugInfoFromToken(FileSystemPath modulePath, uint token) => Task.FromResult<ExtendedDebugData>(null);
      public Task<ExtendedDebugData> GetTypeDebugInfoFromDocument(FileSystemPath documentPath) => Task.FromResult<ExtendedDebugData>(null);
      public FileSystemPath GetDebugDataDirectoryCache() => FileSystemPath.Empty;
    }
  }
}
