/*
 * Starts the process enumerator worker as a separate process and, over a socket wire, checks that
 * it lists running processes with their runtimes and exits when the wire drops. It also checks
 * that bad command lines end the worker with an ArgumentException on stderr. A class fixture keeps
 * a dotnet process alive for the whole test class, so there is always a known .NET process to
 * find.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using JetBrains.Lifetimes;
using JetBrains.Platform.DebuggerAgent.Model;
using JetBrains.Rd;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Impl.SocketWire;
using JetBrains.Rd.Tasks;
using JetBrains.Util;
using Xunit;

namespace JetBrains.ReSharperAutomationTools.ReSharperHost.MsClrProcessEnumerator.Worker.Tests
{
  /// <summary>A .NET process for the tests: the dotnet host running MSBuild on a project that waits.</summary>
  public sealed class DotnetProcess : IDisposable
  {
    /// <summary>
    /// The project's only target runs sleep 30, so the host stays alive long enough for the tests,
    /// and the Guid in the file name keeps separate runs from sharing one project file.
    /// </summary>
    public DotnetProcess()
    {
      Project = Path.Combine(Path.GetTempPath(), "ProcessEnumeratorWorkerTests-wait-" + Guid.NewGuid().ToString("N") + ".proj");
      File.WriteAllText(Project, "<Project><Target Name=\"Wait\"><Exec Command=\"sleep 30\" /></Target></Project>");
      Process = Process.Start(new ProcessStartInfo("dotnet", "msbuild -nologo " + Project) {UseShellExecute = false, RedirectStandardOutput = true});
    }

    public string Project { get; }
    public Process Process { get; }

    public void Dispose()
    {
      if (!Process.HasExited) Process.Kill();
      // The project file is removed even when the host has already finished on its own.
      File.Delete(Project);
    }
  }

  /// <summary>
  /// One DotnetProcess is shared by all tests of this class through the xUnit class fixture.
  /// </summary>
  public class WorkerTests : IClassFixture<DotnetProcess>
  {
    private readonly DotnetProcess myDotnet;

    public WorkerTests(DotnetProcess dotnet)
    {
      myDotnet = dotnet;
    }

    private static ProcessStartInfo Worker(string arguments, bool redirectStandardError = false)
    {
      // The code base, not the location: the test runner runs a shadow copy of the assembly, without its references.
      var startInfo = new ProcessStartInfo(new Uri(typeof(EntryPoint).Assembly.CodeBase).LocalPath, arguments) {UseShellExecute = false, RedirectStandardError = redirectStandardError};
      // The worker's log directory is placed under the temp folder.
      startInfo.EnvironmentVariables["RESHARPER_HOST_LOG_DIR"] = Path.Combine(Path.GetTempPath(), "ProcessEnumeratorWorkerTests-logs");
      // The worker is given the id of the test process as its parent.
      startInfo.EnvironmentVariables[EntryPoint.ENUMERATOR_PARENT_PROCESS_PID] = Process.GetCurrentProcess().Id.ToString();
      return startInfo;
    }

    [Fact]
    public void TheWorkerListsTheProcessesWithTheirRuntimes()
    {
      using (var definition = Lifetime.Define())
      {
        var lifetime = definition.Lifetime;
        var scheduler = new SimpleBackgroundThreadDispatcher(lifetime, Logger.GetLogger("WorkerTests"));
        // The test is the server side and passes the chosen port to the worker as its only
        // argument.
        var wire = new Server(lifetime, scheduler);
        var model = new DebuggerProcessAgentModel(lifetime, new Protocol("Ide", new Serializers(), new Identities(IdKind.Server), scheduler, wire, lifetime));
        var worker = Process.Start(Worker(wire.Port.ToString()));

        // The call waits up to one minute, which covers the worker starting, connecting to the
        // port and answering.
        var processes = ((IRdCall<bool, CalculateProcessesResult>) model.CalculateProcesses).Sync(true, TimeSpan.FromMinutes(1)).Processes;

        // Single requires the fixture's dotnet pid to appear exactly once in the list.
        var dotnet = Assert.IsType<GenericProcessInfo>(processes.Single(process => process.Pid == myDotnet.Process.Id));
        Assert.Equal("dotnet", dotnet.ProcessName);
        Assert.IsType<GenericCoreClrRuntime>(Assert.Single(dotnet.Runtimes));
        var mono = Assert.IsType<GenericProcessInfo>(processes.Single(process => process.Pid == worker.Id));
        // The port must appear with a space on each side, so it matches as a whole argument and
        // not as part of a longer number.
        Assert.Contains(" " + wire.Port + " ", mono.CommandLine);
        Assert.Empty(mono.Runtimes);

        // Terminating the lifetime closes the wire, and the worker must then exit within ten
        // seconds.
        definition.Terminate();
        Assert.True(worker.WaitForExit(10000), "the worker exits when its wire drops");
      }
    }

    [Fact]
    public void LinuxProcessInfoComesFromProc()
    {
      var dotnet = Assert.IsType<GenericProcessInfo>(ProcessInfoUtil.GetLinuxProcessInfo(myDotnet.Process));
      // The reported command line is expected to end with a space after the project path.
      Assert.EndsWith("dotnet msbuild -nologo " + myDotnet.Project + " ", dotnet.CommandLine);
      Assert.IsType<GenericCoreClrRuntime>(Assert.Single(dotnet.Runtimes));

      var self = Process.GetCurrentProcess();
      var mono = Assert.IsType<GenericProcessInfo>(ProcessInfoUtil.GetLinuxProcessInfo(self));
      Assert.Equal(self.Id, mono.Pid);
      Assert.Empty(mono.Runtimes);
    }

    [Theory]
    [InlineData("not-a-port", "Send port must be integer")]
    [InlineData("1 2 3", "Invalid command line args")]
    public void BadArgumentsEndWithTheError(string arguments, string error)
    {
      var worker = Process.Start(Worker(arguments, true));
      // Standard error is read to the end before waiting, so a full pipe cannot keep the worker
      // from exiting.
      var stderr = worker.StandardError.ReadToEnd();
      Assert.True(worker.WaitForExit(10000));
      Assert.Contains("System.ArgumentException: " + error, stderr);
    }
  }
}
