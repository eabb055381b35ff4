/*
 * Serves as both halves of a debugging session. With the argument "debuggee" it only runs
 * Debuggee. Otherwise it builds an Autofac scope for a soft debugger session and starts this same
 * executable as the debuggee at the agent address from SOFT_DEBUGGER_AGENT. The session's event
 * handler queues every stop and the exit into ourStops, and each command (run, step over, step
 * into, continue) is followed by exactly one Wait that takes the event it causes. The breakpoint
 * line comes from scanning Debuggee.cs for its marker.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Autofac;
using JetBrains.Metadata.Debug;
using JetBrains.Metadata.Utils;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Autofac.AssembliesProviders;
using Mono.Debugging.Client;
using Mono.Debugging.Client.CallStacks;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Client.Events;
using Mono.Debugging.Evaluation.TypeResolution;
using Mono.Debugging.ExternalProviders;
using Mono.Debugging.Soft;
using Debugger.Common.CallStacks;
using Debugger.Common.OutputAssemblies;

namespace SoftDebugger
{
  /// <summary>
  /// Does the IDE's part for the soft debugger: starts this program's debuggee half under Mono's debugger agent at the
  /// address the setting SOFT_DEBUGGER_AGENT (host:port) gives, stops it at a breakpoint, prints the call stack, the
  /// locals and the expression given on the command line, steps over and into, sets a catchpoint and runs it to its end.
  /// </summary>
  internal static class Program
  {
    /// <summary>
    /// Filled on the debugger's event thread and drained by the main thread in arrival order.
    /// </summary>
    private static readonly BlockingCollection<TargetEventArgs> ourStops = new BlockingCollection<TargetEventArgs>();

    private static int Main(string[] args)
    {
      // The debuggee is started below with the argument "debuggee", so the child process takes
      // this branch.
      if (args.FirstOrDefault() == "debuggee")
        return Debuggee.Run();

      var agent = Environment.GetEnvironmentVariable("SOFT_DEBUGGER_AGENT");
      if (string.IsNullOrEmpty(agent))
      {
        Console.Error.WriteLine("Set SOFT_DEBUGGER_AGENT to the address the debugger agent listens at, e.g. localhost:55321");
        return 2;
      }
      // All arguments are joined with spaces into one expression, evaluated in the breakpoint
      // frame where calc is a local; the default gives (1+2+10)*2+10 = 36.
      var expression = args.Length > 0 ? string.Join(" ", args) : "calc.Add(1, 2) * 2 + calc.offset";

      var assemblies = new CachedAssembliesProvider(new MarkedAssembliesProvider(typeof(SoftDebuggerSession).Assembly, Logger.GetLogger("example"))).GetAssemblies();
      var builder = new ContainerBuilder();
      builder.RegisterModule(JetLoggingModule.Instance);
      builder.RegisterModule(new JetLifetimeModule());
      // The root container holds logging and lifetimes; the session scope adds the session
      // components and three host services.
      using (var container = builder.Build())
      using (var scope = container.BeginLifetimeScope(b =>
      {
        b.RegisterModule(JetLoggingModule.Instance);
        b.RegisterModule(new SessionComponentsModule(SoftDebuggerType.Instance, assemblies));
        b.RegisterInstance(new HostOutputAssemblies()).As<IOutputAssembliesProvider>();
        b.RegisterInstance(new HostTypeResolver()).As<IExternalTypeResolver>();
        b.RegisterInstance(new HostDecompiler()).As<ITypeDebugInfoProvider>();
      }))
      {
        var session = scope.Resolve<SoftDebuggerSession>();
        session.OutputWriter = (isStderr, text) => Console.Write("[debuggee] " + text);
        session.TargetEvent += (sender, e) =>
        {
          // Other target events are dropped, so Wait sees only stops and the exit.
          if (e.IsStopEvent || e.Type == TargetEventType.TargetExited)
            ourStops.Add(e);
        };

        // The breakpoint is added before the debuggee starts, so it is in place when the Add line
        // first runs; the callback prints each change in its status.
        var (file, line) = FindBreakpointLine();
        session.BreakpointsManager.AddBreakpoint(Lifetime.Eternal, session.PathResolutionManager.CreateUserPathFrom(file), line, 1, true, false, null,
          (bp, status, message) => Console.WriteLine($"Breakpoint {Path.GetFileName(file)}:{line}: {status} {message}"));

        var startInfo = new SoftDebuggerStartInfo(ParseEndPoint(agent))
        {
          Command = typeof(Program).Assembly.Location,
          Arguments = "debuggee"
        };
        session.Run(startInfo, new DebuggerSessionOptions {ProjectAssembliesOnly = false});

        // The first stop is at the Add line in Debuggee.Run, before Add executes.
        var stop = Wait("the breakpoint");
        var thread = stop.Thread;
        Console.WriteLine("Call stack:");
        foreach (var frame in thread.CallStack.Frames)
          Console.WriteLine("  " + Describe(frame));

        var top = thread.CallStack.TopFrame;
        var options = session.EvaluationOptions;
        Console.WriteLine("Locals:");
        foreach (var local in top.GetAllLocals(options))
          Console.WriteLine($"  {local.Name} = {local.DisplayValue}");
        var value = top.GetExpressionValue(expression, options);
        Console.WriteLine($"{expression} = {value.DisplayValue}");

        // NextLine steps over Add to the Twice line; StepLine then enters Twice, so the top frame
        // becomes Calculator.Twice.
        session.NextLine();
        Console.WriteLine("Stepped over to " + Describe(Wait("the step over").Thread.CallStack.TopFrame));
        session.StepLine();
        Console.WriteLine("Stepped into " + Describe(Wait("the step into").Thread.CallStack.TopFrame));

        // The catchpoint is added only now, and Continue then stops at the throw in Fail, because
        // the Add line runs only once.
        session.BreakpointsManager.AddCatchpoint(Lifetime.Eternal, typeof(InvalidOperationException).FullName, false, false, null,
          (cp, status, message) => Console.WriteLine($"Catchpoint {cp.ExceptionName}: {status} {message}"));
        session.Continue();
        var exception = Wait("the catchpoint");
        var exceptionValue = exception.Thread.CallStack.TopFrame.GetException(options);
        Console.WriteLine($"Exception {exceptionValue?.Type}: {exceptionValue?.Message} thrown at " + Describe(exception.Thread.CallStack.TopFrame));

        // After the catchpoint the debuggee catches the exception, prints it and returns 0, which
        // becomes this program's exit code.
        session.Continue();
        var exit = Wait("the end of the program");
        Console.WriteLine($"The debuggee exited with code {exit.ExitCode}");
        return exit.ExitCode;
      }
    }

    /// <summary>
    /// Waits up to 60 seconds for the next queued event. An exit that arrives while anything but
    /// "the end of the program" is expected throws, so the exit check depends on that exact text.
    /// </summary>
    private static TargetEventArgs Wait(string what)
    {
      if (!ourStops.TryTake(out var stop, TimeSpan.FromSeconds(60)))
        throw new TimeoutException("The debuggee did not reach " + what);
      if (stop.Type == TargetEventType.TargetExited && what != "the end of the program")
        throw new InvalidOperationException($"The debuggee exited before {what}");
      return stop;
    }

    /// <summary>
    /// Missing properties print as empty text, and a place is added only when a symbol URL exists,
    /// giving the form Type.Method at File:Line.
    /// </summary>
    private static string Describe(IStackFrame frame)
    {
      var properties = frame.Properties;
      var location = properties?.SourceLocation;
      var place = location?.SymbolUrl == null ? "" : $" at {Path.GetFileName(location.SymbolUrl.OriginUrl)}:{location.Line}";
      return $"{properties?.TypeName}.{properties?.MethodName}{place}";
    }

    /// <summary>The line of Debuggee.cs marked "// breakpoint".</summary>
    private static (string file, int line) FindBreakpointLine([CallerFilePath] string programFile = null)
    {
      var file = Path.Combine(Path.GetDirectoryName(programFile), "Debuggee.cs");
      var lines = File.ReadAllLines(file);
      return (file, Array.FindIndex(lines, x => x.Contains("// breakpoint")) + 1);
    }

    private static IPEndPoint ParseEndPoint(string address)
    {
      // Splits at the last colon, so "localhost:55321" gives host "localhost" and port 55321. A
      // name is resolved by DNS to its first IPv4 address, and input without a colon makes
      // Substring throw.
      var colon = address.LastIndexOf(':');
      var host = address.Substring(0, colon);
      var ip = IPAddress.TryParse(host, out var parsed) ? parsed : Dns.GetHostAddresses(host).First(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
      return new IPEndPoint(ip, int.Parse(address.Substring(colon + 1)));
    }

    /// <summary>The IDE's list of the solution's outputs (host stand-in): this program is the only project.</summary>
    private sealed class HostOutputAssemblies : IOutputAssembliesProvider
    {
      /// <summary>
      /// The single entry gives this assembly's name, file and folder.
      /// </summary>
      private readonly IOutputAssembliesInfo myInfo = new OutputAssembliesInfo(new[]
      {
        new DebuggerOutputAssemblyInfo(typeof(Program).Assembly.GetName().Name, typeof(Program).Assembly.Location, Path.GetDirectoryName(typeof(Program).Assembly.Location))
      });

      /// <summary>
      /// Both overloads return the same completed task at once, so the timeout never matters.
      /// </summary>
      public Task<IOutputAssembliesInfo> GetOutputAssemblies() => Task.FromResult(myInfo);
      public Task<IOutputAssembliesInfo> GetOutputAssemblies(TimeSpan timeout) => Task.FromResult(myInfo);
      public IOutputAssembliesInfo CachedOutputAssembliesInfo => myInfo;
    }

    /// <summary>The IDE's decompiler (host stand-in): it makes no sources for modules without symbols.</summary>
    private sealed class HostDecompiler : ITypeDebugInfoProvider
    {
      /// <summary>
      /// Returns null debug data for every request and an empty cache directory.
      /// </summary>
      public Task<ExtendedDebugData> GetTypeDebugInfoFromToken(FileSystemPath modulePath, uint token) => Task.FromResult<ExtendedDebugData>(null);
      public Task<ExtendedDebugData> GetTypeDebugInfoFromDocument(FileSystemPath documentPath) => Task.FromResult<ExtendedDebugData>(null);
      public FileSystemPath GetDebugDataDirectoryCache() => FileSystemPath.Empty;
    }

    /// <summary>The IDE's resolution of type names in the source (host stand-in): it knows none beyond the symbols.</summary>
    private sealed class HostTypeResolver : IExternalTypeResolver
    {
      /// <summary>
      /// Returns null for every identifier, leaving type resolution to the symbols.
      /// </summary>
      public string ResolveType(string identifier, SourceLocation location) => null;
    }
  }
}
