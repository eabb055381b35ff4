// The IDE's end of the process enumerator (part 039): opens a protocol server on a free loopback port, starts the
// worker program with that port (and with ENUMERATOR_PARENT_PROCESS_PID set to this process), calls
// CalculateProcesses and prints each process, one a line: pid, name, runtimes, command line.
using System;
using System.Diagnostics;
using System.Linq;
using JetBrains.Lifetimes;
using JetBrains.Platform.DebuggerAgent.Model;
using JetBrains.Rd;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Impl.SocketWire;
using JetBrains.Rd.Tasks;
using JetBrains.Util;

public static class Program
{
  public static void Main()
  {
    using (var definition = Lifetime.Define())
    {
      var lifetime = definition.Lifetime;
      var scheduler = new SimpleBackgroundThreadDispatcher(lifetime, Logger.GetLogger("ProcessEnumeratorExample"));
      var wire = new Server(lifetime, scheduler);
      var protocol = new Protocol("ProcessEnumeratorExample", new Serializers(), new Identities(IdKind.Server), scheduler, wire, lifetime);
      var model = new DebuggerProcessAgentModel(lifetime, protocol);

      // The worker is beside this program (a reference of its project); Mono runs it with the runtime of this one.
      var startInfo = new ProcessStartInfo(typeof(DebuggerProcessAgentModel).Assembly.Location, wire.Port.ToString()) {UseShellExecute = false};
      startInfo.EnvironmentVariables["ENUMERATOR_PARENT_PROCESS_PID"] = Process.GetCurrentProcess().Id.ToString();
      Process.Start(startInfo);

      var result = ((IRdCall<bool, CalculateProcessesResult>) model.CalculateProcesses).Sync(true, TimeSpan.FromMinutes(1));
      foreach (var process in result.Processes.OrderBy(process => process.Pid))
      {
        var runtimes = (process as GenericProcessInfo)?.Runtimes ?? (process as WindowsProcessInfo)?.Runtimes;
        var commandLine = (process as GenericProcessInfo)?.CommandLine ?? (process as WindowsProcessInfo)?.CommandLine;
        Console.WriteLine("{0}\t{1}\t{2}\t{3}", process.Pid, process.ProcessName,
          runtimes == null || runtimes.Count == 0 ? "-" : string.Join(", ", runtimes), commandLine?.Trim());
      }
    }
    // The lifetime's end closes the connection; the worker exits when its wire drops.
  }
}
