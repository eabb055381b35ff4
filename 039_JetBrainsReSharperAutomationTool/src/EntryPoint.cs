using System;
using JetBrains.Application.BuildScript;
using JetBrains.Diagnostics;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Logging;
using System.Linq;


namespace JetBrains.ReSharperAutomationTools.ReSharperHost.MsClrProcessEnumerator.Worker
{
    public static class EntryPoint
    {
        public static void Main()
        {
            Logger.Catch(() =>
            {
                var logger = Logger.GetLogger<DebuggerProcessAgentMaster>();
                var args = Environment.GetCommandLineArgs().Skip(1).ToArray();
  
                // This lifetime owns the file listener and the agent's connections for the rest of
                // the run.
                var ld = Lifetime.Define();

                // not use shared log because it's not collected on CI
                if (Environment.GetEnvironmentVariable("RESHARPER_HOST_LOG_DIR") == null)
                {
                    var dir = CompanySpecificFolderLocations.LocalAppdata / "RiderRemoteDebugger" /
                              GlobalDefines.FullMarketingVersionStringWithoutSpaces / "Logs" /
                              "MsClrProcessEnumeratorWorker";
                    Environment.SetEnvironmentVariable("RESHARPER_HOST_LOG_DIR", dir.FullPath);
                }

                var logConf = FileSystemPath.TryParse(Environment.GetEnvironmentVariable("RESHARPER_LOG_CONF"));
                // A valid existing config file replaces the default file listener entirely.
                if (logConf.IsValidAndExistFile())
                    LogManager.Instance.Initialize(logConf);
                else
                    Logger.AttachListener(ld.Lifetime, () => new FileLogEventListener("{env.RESHARPER_HOST_LOG_DIR}/{pname}_{date}.log", exclusive: true), "", "file-listener");
                

                // Unhandled exceptions are logged, whether or not they are Exception objects, and
                // the process then exits with ExitCodeOnUnhandledException.
                AppDomain.CurrentDomain.UnhandledException += (sender, eventArgs) =>
                {
                    var exceptionObject = eventArgs.ExceptionObject;
                    if (exceptionObject is Exception e)
                        logger.Error(e, "Unhandled exception");
                    else
                        logger.Error("Unhandled exception: {0}", exceptionObject);
                    
                    Environment.Exit(ExitCodeOnUnhandledException);
                };

                ProcessWatchdog.StartWatchdogForPidEnvironmentVariable(ENUMERATOR_PARENT_PROCESS_PID);
                // For example, "7000" connects the master to port 7000. Inputs such as "slave"
                // with no port, "abc" or three arguments all throw ArgumentException.
                try
                {
                    // args length is from 0 to 2
                    if (args.Length == 0)
                    {
                        // backward compatibility
                        new DebuggerProcessAgentMaster(logger, ld.Lifetime).Start();
                    }
                    else if (args.Length == 1)
                    {
                        // master agent with wire port and no slave - mono case
                        if (!int.TryParse(args[0], out var port))
                            throw new ArgumentException("Send port must be integer");
                        new DebuggerProcessAgentMaster(logger, ld.Lifetime, port).Start();
                    }
                    else if (args.Length == 2 && args[0] == "slave")
                    {
                        // agent for start process in 32-bit mode
                        if (!int.TryParse(args[1], out var port))
                            throw new ArgumentException("Port must be integer");
                        new DebuggerProcessAgentSlave(logger, ld.Lifetime, port).Start();
                    }
                    else
                    {
                        throw new ArgumentException("Invalid command line args");
                    }
                }
                catch (Exception e)
                {
                    // The exception is rethrown after logging, so it still propagates out of the
                    // Logger.Catch callback.
                    logger.Error(e);
                    throw;
                }
            });
        }

        /// <summary>
        /// Name of the environment variable passed to ProcessWatchdog at startup.
        /// </summary>
        public const string ENUMERATOR_PARENT_PROCESS_PID = "ENUMERATOR_PARENT_PROCESS_PID";
        public const int ExitCodeOnUnhandledException = 500;
    }
}
