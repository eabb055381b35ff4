/*
 * Runs inside the 32-bit child process. It connects back as a client to the port the master passed
 * on the command line and answers CalculateRuntimes requests with the runtime versions loaded in a
 * given process id. Start binds the handler and then blocks in dispatcher.Run.
 */
using JetBrains.Debugger.CorApi;
using ComInterop = JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Lifetimes;
using JetBrains.Platform.DebuggerAgent.Model.Reversed;
using JetBrains.Rd;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Impl.SocketWire;
using JetBrains.Rd.Tasks;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.ReSharperAutomationTools.ReSharperHost.MsClrProcessEnumerator.Worker
{
    public class DebuggerProcessAgentSlave
    {
        private readonly ILogger myLogger;
        private readonly Lifetime myLifetime;
        private readonly int myPort;

        public DebuggerProcessAgentSlave(ILogger logger, Lifetime lifetime, int port)
        {
            myLogger = logger;
            myLifetime = lifetime;
            myPort = port;
        }

        public void Start()
        {
            myLogger.Verbose($"Starting slave agent on port {myPort}");

            var dispatcher = new RdSimpleDispatcher(myLifetime, myLogger, "ProcessAgentSlave");

            var wire = new Client(myLifetime, dispatcher, myPort);
            var protocol = new Protocol("ProcessAgentSlave", new Serializers(), new Identities(IdKind.Client), dispatcher, wire, myLifetime);

            var model = new DebuggerProcessAgentSlaveModel(myLifetime, protocol);
            model.CalculateRuntimes.Set(CalculateRuntimes);

            dispatcher.Run();
        }

        /// <summary>
        /// The pid is cast to uint for the debugger interop call. An inaccessible process is only
        /// logged, and whatever list the call returned is still sent back.
        /// </summary>
        private RuntimeInfo CalculateRuntimes(int pid)
        {
            var inaccessible = false;
            var runtimes = myLogger.DoCalculation($"Runtimes for {pid}", null,
                 () => ComInterop.CorDebugFactory.GetProcessLoadedRuntimeVersions((uint)pid, out inaccessible));
            if (inaccessible)
                myLogger.Verbose($"Process {pid} is inaccessible");
            return new RuntimeInfo(runtimes);
        }

    }
}
