/*
 * Builds a debugger session the same way the host does, from an Autofac container. The root scope
 * holds global components and a child scope holds the components of one debugger type. The tests
 * then check parts obtained from the session: the breakpoint manager's error messages and the
 * source hash checker. Host-side services are replaced by stubs that return nothing, and the
 * output list can be passed in so the Razor test can reuse HostOutputs. Other tests exercise
 * standalone pieces: the working directory choice, the helper-thread executor and the CoreCLR
 * runtime locator against a real process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Debugger.Common;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Debugger.Common.CallStacks;
using Debugger.Common.OutputAssemblies;
using JetBrains.Interop.WinApi;
using JetBrains.Metadata.Debug;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Autofac.AssembliesProviders;
using Mono.Debugging.Client;
using Mono.Debugging.Evaluation.TypeResolution;
using Mono.Debugging.ExternalProviders;
using Mono.Debugging.Win32.Breakpoints;
using Mono.Debugging.Win32.RazorPathResolution;
using Mono.Debugging.Win32.Utils;
using Xunit;

namespace Mono.Debugging.Win32.Tests
{
  /// <summary>The session composed as the host composes it, and the parts reached through it.</summary>
  public class BreakpointsAndSessionTests
  {
    /// <summary>
    /// The caller owns the returned scope and disposes it; disposing a child lifetime scope leaves
    /// its parent container alive.
    /// </summary>
    internal static ILifetimeScope BeginSession(DebuggerType type, IOutputAssembliesProvider outputs = null)
    {
      // The same assembly list feeds both the global and the session modules, so both scopes draw
      // on one set of components.
      var assemblies = new CachedAssembliesProvider(new MarkedAssembliesProvider(typeof(CorDebuggerSession).Assembly, Logger.GetLogger("test"))).GetAssemblies();
      var builder = new ContainerBuilder();
      builder.RegisterModule(JetLoggingModule.Instance);
      builder.RegisterModule(new JetLifetimeModule());
      builder.RegisterModule(new GlobalComponentsModule(assemblies));
      var container = builder.Build();
      // Session components are registered in a child scope built for the given debugger type; the
      // Core CLR test below shows that the desktop session class is then not registered.
      return container.BeginLifetimeScope(b =>
      {
        b.RegisterModule(JetLoggingModule.Instance);
        b.RegisterModule(new SessionComponentsModule(type, assemblies));
        // A null outputs argument becomes an empty output list.
        b.RegisterInstance(outputs ?? new HostOutputs(new DebuggerOutputAssemblyInfo[0])).As<IOutputAssembliesProvider>();
        // Stubs for host services: type names never resolve, no debug data is found and no
        // expression ranges are known.
        b.RegisterInstance(new NoTypes()).As<IExternalTypeResolver>();
        b.RegisterInstance(new NoDecompiler()).As<ITypeDebugInfoProvider>();
        b.RegisterInstance(new NoRanges()).As<IExpressionRangeProvider>();
      });
    }

    [Fact]
    public void SessionsAreComposedWithTheirComponents()
    {
      using (var scope = BeginSession(GenericCoreClrDebuggerType.Instance))
      {
        var session = scope.Resolve<GenericCoreClrDebuggerSession>();
        Assert.IsType<CorBreakpointsManager>(session.BreakpointsManager);
        Assert.NotNull(session.EventProcessor);
        Assert.NotNull(session.Stepper);
        Assert.NotNull(session.MetadataStorage);
        Assert.NotNull(session.BinariesLocator);
        Assert.False(scope.IsRegistered<DesktopClrDebuggerSession>());
      }
      using (var scope = BeginSession(DesktopClrDebuggerType.Instance))
        Assert.IsType<CorBreakpointsManager>(scope.Resolve<DesktopClrDebuggerSession>().BreakpointsManager);
    }

    [Fact]
    public void BreakpointErrorsGetUserMessages()
    {
      using (var scope = BeginSession(GenericCoreClrDebuggerType.Instance))
      {
        var manager = (CorBreakpointsManager) scope.Resolve<GenericCoreClrDebuggerSession>().BreakpointsManager;
        // Success maps to a (true, null) pair, with no message.
        Assert.Equal((true, (string) null), manager.HandleBreakpointFailure(HResults.S_OK));
        // Three specific failure codes turn into fixed user messages; the unchecked casts let
        // these negative HRESULT bit patterns fit in an int.
        Assert.Equal("Process terminated", manager.HandleBreakpointFailure((HResults) unchecked((int) 0x80131301)).Message);
        Assert.Equal("Module is not loaded", manager.HandleBreakpointFailure((HResults) unchecked((int) 0x80131309)).Message);
        Assert.Equal("Invalid breakpoint position", manager.HandleBreakpointFailure((HResults) unchecked((int) 0x80131345)).Message);
        // Any other code fails with a message that still carries the code in hex, here 0x80004005.
        var other = manager.HandleBreakpointFailure((HResults) unchecked((int) 0x80004005));
        Assert.False(other.Success);
        Assert.Contains("0x80004005", other.Message);
      }
    }

    [Fact]
    public void SourceHashIsCheckedAgainstTheFile()
    {
      var file = Path.GetTempFileName();
      File.WriteAllText(file, "class A {}");
      byte[] sha;
      using (var algorithm = System.Security.Cryptography.SHA256.Create())
        sha = algorithm.ComputeHash(File.ReadAllBytes(file));
      using (var scope = BeginSession(GenericCoreClrDebuggerType.Instance))
      {
        var checker = scope.Resolve<ISourceHashCheckerProvider>().GetSourceHashChecker();
        Assert.True(checker.CheckHash(file, "SHA256", sha));
        sha[0] ^= 1;
        Assert.False(checker.CheckHash(file, "SHA256", sha));
      }
    }

    [Fact]
    public void WorkingDirectoryIsTheGivenOneOrTheProgramsFolder()
    {
      // The trailing separator of the temp path is trimmed so it compares equal to the folder of
      // the program path built from it.
      var folder = Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar);
      var program = Path.Combine(folder, "app", "run.exe");
      // With no working directory, the program's own folder is used; a given directory is used as
      // is; an empty command falls back to the temp path.
      Assert.Equal(Path.Combine(folder, "app"), new DebuggerStartInfo {Command = program}.PrepareWorkingDirectory().FullPath);
      Assert.Equal(folder, new DebuggerStartInfo {Command = program, WorkingDirectory = folder}.PrepareWorkingDirectory().FullPath);
      Assert.Equal(FileSystemDefinition.GetTempPath(), new DebuggerStartInfo {Command = ""}.PrepareWorkingDirectory());
    }

    [Fact]
    public void HelperThreadRunsActionsInOrderUntilTheLifetimeEnds()
    {
      var definition = new LifetimeDefinition();
      var executor = new DebuggerHelperThreadExecutor(definition.Lifetime);
      var done = new TaskCompletionSource<string>();
      var order = "";
      executor.Queue(() => order += "a");
      // A throwing action does not stop the queue: "b" still runs after it.
      executor.Queue(() => throw new InvalidOperationException("logged, not fatal"));
      executor.Queue(() => order += "b");
      // The result records the order of the actions and the name of the thread that ran them, a
      // fixed name with a trailing space, as asserted below.
      executor.Queue(() => done.SetResult(order + Thread.CurrentThread.Name));
      // The wait is bounded, so a stalled helper thread fails the test instead of hanging it.
      Assert.True(done.Task.Wait(TimeSpan.FromSeconds(10)));
      Assert.Equal("abCorDebug helper thread ", done.Task.Result);
      definition.Terminate();
      // Once the lifetime has ended, queuing throws.
      Assert.ThrowsAny<Exception>(() => executor.Queue(() => { }));
    }

    [Fact]
    public void LocatorFindsTheRuntimeOfARunningDotNetProcess()
    {
      // The test returns early on other platforms; the checks below expect libcoreclr.so.
      if (PlatformUtil.RuntimePlatform != PlatformUtil.Platform.Linux)
        return;
      // A long-running .NET program of the SDK: the compiler server waits for clients on its pipe.
      var dotnet = new[] {Environment.GetEnvironmentVariable("DOTNET_HOST_PATH"), "/usr/share/dotnet/dotnet", "/usr/lib/dotnet/dotnet"}
        .First(x => !string.IsNullOrEmpty(x) && File.Exists(x) && Directory.Exists(Path.Combine(Path.GetDirectoryName(x), "sdk")));
      // The host is the first candidate path that exists and has an sdk folder next to it; the
      // server is the first VBCSCompiler.dll under that folder whose path contains "bincore".
      var server = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(dotnet), "sdk"), "VBCSCompiler.dll", SearchOption.AllDirectories)
        .First(x => x.Contains("bincore"));
      // The pipe name gets a new GUID on each run, so no other server instance shares the same
      // pipe.
      using (var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dotnet, $"\"{server}\" -pipename:h006test{Guid.NewGuid():N}") {UseShellExecute = false}))
      {
        try
        {
          FileSystemPath found = null;
          // The locator is polled up to 50 times, 200 ms apart (about 10 seconds in all), until it
          // finds a directory.
          for (var i = 0; i < 50 && found == null; i++)
          {
            Thread.Sleep(200);
            found = new CoreClrBinariesLocator(Logger.GetLogger("test")).GetCoreClrBinariesDirectoryForProcess(process.Id);
          }
          Assert.NotNull(found);
          Assert.True(File.Exists(Path.Combine(found.FullPath, "libcoreclr.so")));
          Assert.Contains("Microsoft.NETCore.App", found.FullPath);
        }
        finally
        {
          // Otherwise the server keeps running, so it is killed in the finally block whether or
          // not the asserts pass.
          process.Kill();
        }
      }
    }

    /// <summary>
    /// Every member returns the same fixed info; the timeout overload ignores its timeout, and both
    /// overloads return completed tasks.
    /// </summary>
    internal sealed class HostOutputs : IOutputAssembliesProvider
    {
      private readonly IOutputAssembliesInfo myInfo;
      public HostOutputs(DebuggerOutputAssemblyInfo[] assemblies) => myInfo = new OutputAssembliesInfo(assemblies);
      public Task<IOutputAssembliesInfo> GetOutputAssemblies() => Task.FromResult(myInfo);
      public Task<IOutputAssembliesInfo> GetOutputAssemblies(TimeSpan timeout) => Task.FromResult(myInfo);
      public IOutputAssembliesInfo CachedOutputAssembliesInfo => myInfo;
    }

    private sealed class NoRanges : IExpressionRangeProvider
    {
      public IReadOnlyList<ExpressionCallSite> GetExpressionListForRange(string path, int startLine, int startColumn, int endLine, int endColumn) => null;
      public ExpressionRange GetExpressionRangeForStartOffset(string path, int startLine, int startColumn) => ExpressionRange.Empty;
    }

    private sealed class NoTypes : IExternalTypeResolver
    {
      public string ResolveType(string identifier, SourceLocation location) => null;
    }

    private sealed class NoDecompiler : ITypeDebugInfoProvider
    {
      public Task<ExtendedDebugData> GetTypeDebugInfoFromToken(FileSystemPath modulePath, uint token) => Task.FromResult<ExtendedDebugData>(null);
      public Task<ExtendedDebugData> GetTypeDebugInfoFromDocument(FileSystemPath documentPath) => Task.FromResult<ExtendedDebugData>(null);
      public FileSystemPath GetDebugDataDirectoryCache() => FileSystemPath.Empty;
    }
  }
}
