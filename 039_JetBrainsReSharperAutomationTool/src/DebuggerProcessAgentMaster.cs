/*
 * Runs an agent that reports the processes on this machine over an Rd protocol connection and
 * blocks serving requests until the process is killed. Start picks the wire from the port: with no
 * port it listens as a server on a fixed port, and otherwise it connects as a client to the given
 * local port. It then binds CalculateProcesses and, on 64-bit Windows, launches a 32-bit copy of
 * the executable in slave mode, linked back through a second server wire. The slave answers
 * runtime-version queries for individual processes. mySlaveModel is the shared state between the
 * two links: it is written on the slave dispatcher once the child has started, and it is read by
 * trace forwarding and runtime lookups, which do nothing or return empty results while it is null.
 * Everything must be wired before dispatcher.Run, because that call blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using JetBrains.Annotations;
using JetBrains.Application.BuildScript.Install.Launcher;
using JetBrains.Collections.Viewable;
using JetBrains.Diagnostics;
using JetBrains.Interop.WinApi;
using JetBrains.Lifetimes;
using JetBrains.Platform.DebuggerAgent.Model;
using JetBrains.Platform.DebuggerAgent.Model.Direct;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Impl.SocketWire;
using JetBrains.Rd.Tasks;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.ReSharperAutomationTools.ReSharperHost.MsClrProcessEnumerator.Worker
{
    public class DebuggerProcessAgentMaster
    {
        /// <summary>
        /// Listening port for remote mode, which is used whenever the port passed in is 0.
        /// </summary>
        public const int RemoteAgentListenPort = 50271;

        private readonly ILogger myLogger;
        private readonly Lifetime myLifetime;
        private readonly int myPort;
        /// <summary>
        /// Stays null until the 32-bit child has started, and stays null for good when no child is
        /// launched. It is set from the slave dispatcher's thread, so readers copy it into a local
        /// before use.
        /// </summary>
        [CanBeNull] private DebuggerProcessAgentSlaveModel mySlaveModel;

        /// <summary>
        /// A port of 0 selects the server mode on RemoteAgentListenPort. Any other value, for
        /// example 12345, makes the agent connect as a client to that port.
        /// </summary>
        public DebuggerProcessAgentMaster(ILogger logger, Lifetime lifetime, int port = 0)
        {
            myLogger = logger;
            myLifetime = lifetime;
            myPort = port;
        }

        public void Start()
        {
            // All callbacks of the main model run on this dispatcher, and its Run at the end of
            // Start blocks the calling thread.
            var dispatcher = new RdSimpleDispatcher(myLifetime, myLogger);

            Base wire;
            if (myPort == 0)
            {
                myLogger.Verbose($"Port was not specified. Starting agent in remote mode on {IPAddress.Any}:{RemoteAgentListenPort}");
                wire = new Server(myLifetime, dispatcher, new IPEndPoint(IPAddress.Any, RemoteAgentListenPort));
            }
            else
            {
                myLogger.Verbose($"Starting agent on port {myPort}");
                wire = new Client(myLifetime, dispatcher, myPort, "ProcessEnumeratorWorker");
            }

            // Any change of the wire to disconnected ends the whole process. Logging is wrapped so
            // that a failure to log cannot stop the Kill.
            wire.Connected.Change.Advise(myLifetime, connected =>
            {
                if (connected) return;
                try
                {
                    LogLog.Error("Wire disconnected, exiting");
                }
                catch
                {
                    // ignored
                }

                System.Diagnostics.Process.GetCurrentProcess().Kill();
            });

            var protocol = new Protocol("ProcessAgentMaster", new Serializers(), new Identities(IdKind.Client), dispatcher, wire, myLifetime);

            var model = new DebuggerProcessAgentModel(myLifetime, protocol);

            // View runs again for each new set of categories, and lf ends when the set changes. As
            // a result, the raised TRACE level applies only to the current categories. The set is
            // forwarded to the slave on the slave's own scheduler, but only if the slave model
            // already exists at that moment.
            model.TraceCategories.View(myLifetime, (lf, categories) =>
            {
                LogManager.Instance.ApplyTransformation(lf, "Enable Clr Enumerator trace categories: " + categories.ToStringWithCount(false),
                    LogConfig.SetLevelAtLeast(LoggingLevel.TRACE, categories.ToArray()));

                // master to slave agent
                var slaveModel = mySlaveModel;
                slaveModel?.Proto.Scheduler.Queue(() => slaveModel.TraceCategories.Set(categories));
            });

            // launch 32-bit slave proc under windows x64 to attach to x86 runtimes
            if (PlatformUtil.IsRunningUnderWindows && Environment.Is64BitProcess)
            {
                // The slave link gets its own background dispatcher because the main dispatcher's
                // Run will block this thread.
                var slaveDispatcher = new SimpleBackgroundThreadDispatcher(myLifetime, myLogger);
                slaveDispatcher.StartAsync();
                // reverse wire
                var slaveWire = new Server(myLifetime, slaveDispatcher);
                // Server identities are used here because the child's protocol uses client
                // identities, which keeps the ids from the two ends apart.
                var slaveProto = new Protocol("ProcessAgentSlave", new Serializers(), new Identities(IdKind.Server), slaveDispatcher, slaveWire, myLifetime);
                // If the executable is missing or fails to start, mySlaveModel stays null and
                // every runtime lookup returns an empty list.
                slaveDispatcher.Queue(() =>
                {
                    var process = RunSlaveProcess_Windows(slaveWire.Port);
                    if (process != null)
                    {
                        mySlaveModel = new DebuggerProcessAgentSlaveModel(myLifetime, slaveProto);
                    }
                });
            }

            // The handler has to be bound before dispatcher.Run, because requests are only served
            // from inside that loop.
            model.CalculateProcesses.Set(CalculateProcesses);

            dispatcher.Run();
        }

        /// <summary>
        /// The work is done synchronously on the dispatcher, and the result is wrapped in an
        /// already completed task.
        /// </summary>
        private RdTask<CalculateProcessesResult> CalculateProcesses(Lifetime lifetime, bool b)
        {
            myLogger.Verbose("Collect processes was called");
            var result = CollectProcesses();
            myLogger.Verbose("Collect processes successfull. Result count: {0}", result.Count);
            myLogger.Trace(string.Join("; ", result.Select(info => info.PrintToString())));
            return RdTask<CalculateProcessesResult>.Successful(new CalculateProcessesResult(result));
        }

        /// <summary>
        /// One UserDataHolder is shared by every per-process lookup in a single collection.
        /// Processes for which ProcessInfoUtil returns null are left out of the result.
        /// </summary>
        private List<RdProcessInfoBase> CollectProcesses()
        {
            var result = new List<RdProcessInfoBase>();
            var holder = new UserDataHolder();
            var processes = myLogger.DoCalculation("CollectProcesses", "Process.GetProcesses()", Process.GetProcesses);
            myLogger.DoActivity("CollectProcesses", "Gettings processes info", () =>
            {
                foreach (System.Diagnostics.Process process in processes)
                {
                    var info = ProcessInfoUtil.GetProcessInfo(process, holder, GetLoadedRuntimesViaSlave);
                    if (info == null) continue;
                    result.Add(info);
                }
            });
            return result;            
        }

        /// <summary>
        /// This is passed to ProcessInfoUtil as a callback. It blocks the caller until the slave
        /// replies, and it returns an empty list when no slave model exists.
        /// </summary>
        private List<string> GetLoadedRuntimesViaSlave(int pid)
        {
            var slaveModel = mySlaveModel;
            if (slaveModel != null)
            {
                return myLogger.DoCalculation($"Runtimes for {pid}", null,
                        () => slaveModel.CalculateRuntimes.Start(pid, null).AsTask().Result.LoadedRuntimes);
            }

            return new List<string>();
        }
        
        /// <summary>
        /// Starts the 32-bit executable with the arguments "slave &lt;port&gt;", for example "slave
        /// 51234", which EntryPoint routes to DebuggerProcessAgentSlave. The child's environment
        /// also sets the process prefix "x86-". Returns null when the file does not exist.
        /// </summary>
        private Process RunSlaveProcess_Windows(int port)
        {
            var path = GetAssemblyLocation32();
            var proc = new ProcessStartInfo(path.FileAccessPath, $"slave {port}"){UseShellExecute = false};
            proc.EnvironmentVariables["RESHARPER_HOST_PROCESS_PREFIX"] = "x86-";
            
            if (!path.ExistsFile)
            {
                myLogger.Error($"File {path} not found");
                return null;                
            } 
            var process = Process.Start(proc);
            if (process != null)
            {
                // EnableRaisingEvents must be true for Exited to fire, and that handler logs the
                // child's exit code.
                process.EnableRaisingEvents = true;
                process.Exited += (sender, args) => { myLogger.Verbose($"Process {path.NameWithoutExtension} {process.Id} exited with code {process.ExitCode}"); };
            }
            return process;
        }

        /// <summary>
        /// Builds the path as the executing assembly's directory joined with the launcher product
        /// name, the x86 executable suffix and ".exe".
        /// </summary>
        private static FileSystemPath GetAssemblyLocation32()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetPath().Parent /
                   (BuildScript.GenerateMsClrProcessEnumeratorLaunchers
                        .LauncherProductName +
                    new LauncherConfig(ProcessorArchitecture.X86).GetDefaultExeFileSuffix() + ".exe");
        }
    }
}
