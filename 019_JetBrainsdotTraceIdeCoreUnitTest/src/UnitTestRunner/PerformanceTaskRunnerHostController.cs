/*
 * Runs unit tests under the dotTrace profiler for one launch. It rejects unsupported run
 * strategies and engines, maps the test's CLR engine to the profiler's engine, builds a profiling
 * configuration, and starts the runner through a lazily created profile session. Each profiling
 * start goes through three chained tasks: a free-threaded wait on a one-slot semaphore, then
 * configuration on the guarded main thread, then the profiler start on that same scheduler. A run
 * holds the slot until its profiling finishes or a later step fails, so profiled runs go one at a
 * time. The user edits the configuration once per launch, and a cancelled edit cancels every run
 * that takes the slot afterwards.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Application.Processes;
using JetBrains.Application.Threading;
using JetBrains.Application.Threading.Tasks;
using JetBrains.Common.UnitTesting.ControlKindProviders;
using JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders;
using JetBrains.Common.UnitTesting.HostController;
using JetBrains.dotTrace.UnitTesting.ClientController;
using JetBrains.DotTrace.Ide.Core.Common.Interfaces;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Configuration.Argument;
using JetBrains.Profiler.ProfilingSessions.Sessions;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.ProfilingInstance;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.ReSharper.UnitTestFramework.Launch;
using JetBrains.ReSharper.UnitTestFramework.Strategy;
using JetBrains.Util;

namespace JetBrains.dotTrace.Ide.Core.UnitTesting.Core.UnitTestRunner
{
    public class PerformanceTaskRunnerHostController : ProfilerTaskRunnerHostController
    {
        /// <summary>
        /// The single slot serializes profiled runs: it is taken in BuildProfilingTask and released
        /// by the profilingFinished handler or by the final catch.
        /// </summary>
        private readonly SemaphoreSlim mySignal = new SemaphoreSlim(1, 1);
        private readonly IShellLocks myShellLocks;
        private readonly IThreading myThreading;
        private readonly IProfileConfigurationManager myConfigurationManager;
        /// <summary>
        /// Started on first access in the configuration stage, so a launch whose runs never get
        /// that far starts no session.
        /// </summary>
        private readonly Lazy<UnitTestProfileSession> myActiveSession;
        /// <summary>
        /// Stays null until the user confirms the configuration edit; once set, later runs of this
        /// launch reuse it without asking again.
        /// </summary>
        private volatile ProfileConfiguration myEditedByUserConfiguration;
        /// <summary>
        /// Set when the user cancels the edit; every run that later takes the slot then throws
        /// OperationCanceledException.
        /// </summary>
        private volatile bool myLaunchWasCanceled;
        private readonly IControlKindProvider myControlKindProvider;

        public PerformanceTaskRunnerHostController(
            ILogger logger,
            IUnitTestLaunch launch,
            ProfilerPacketHandler profilerPacketHandler,
            IShellLocks shellLocks,
            IThreading threading,
            string hostId,
            IUnitTestSessionLauncher launcher,
            IProfileConfigurationManager configurationManager,
            IControlKindProvider controlKindProvider,
            IDotTraceEvaluationTrackerFacade evaluationTrackerFacade,
            IProcessStartInfoPatcher processStartInfoPatcher,
            DependencyResolver dependencyResolver) :
            base(logger, launch, profilerPacketHandler, processStartInfoPatcher, threading, dependencyResolver)
        {
            myShellLocks = shellLocks;
            myThreading = threading;
            HostId = hostId;
            myConfigurationManager = configurationManager;
            // Deferred so the session is started only when first needed, bound to the launch
            // lifetime.
            myActiveSession = Lazy.Of(() => launcher.StartNewSession(launch.Lifetime), true);
            myControlKindProvider = controlKindProvider;
            // The launch is registered in Trace mode; per-run settings are later read back with
            // GetSettings(run).
            myControlKindProvider.RegisterLaunch(launch, ControlKindProviderMode.Trace);
            evaluationTrackerFacade.FireEntityUsed();
        }

        public override string HostId { get; }

        protected override Type GetClientControllerType(JetBrains.ReSharper.UnitTestFramework.Launch.IUnitTestRun run)
        {
            return typeof(PerformanceTaskRunnerClientController);
        }

        protected override Task PrepareForRunCore(IUnitTestRun run)
        {
            // Only out-of-process and Metro strategies reach the base preparation. Any other
            // strategy yields a faulted task rather than a thrown exception, so the caller sees
            // the failure through the task.
            if (run.RunStrategy is IOutOfProcessUnitTestRunStrategy || run.RunStrategy is IMsTestMetroStrategy)
            {
                return base.PrepareForRunCore(run);
            }

            return Task.FromException(new Exception("Unable to profile the test: Currently, this type of tests is not supported"));
        }

        protected override Task<IMeasureProfilingInstance> StartTaskRunnerProfiling(IUnitTestRun run,
            FileSystemPath runnerPath,
            string runnerCommandLineArgs,
            FileSystemPath workingDirectory,
            IDictionary<string, string> additionalEnvironment,
            Guid? chainProfiler,
            IUnitTestRunStrategy strategy)
        {
            ClrEngine enginetype = GetClrEngine(run);

            // Off Windows only Mono and .NET Core engines can be profiled, so any other run fails
            // with the reason instead of starting.
            if (!ClrEngineIsSupported(enginetype, out string notSupportedMessage))
            {
                // The failure is returned as a faulted task, the same way later failures in
                // BuildProfilingTask reach the caller.
                var taskCompletionSource = new TaskCompletionSource<IMeasureProfilingInstance>();
                taskCompletionSource.SetException(new NotSupportedException(notSupportedMessage));
                return taskCompletionSource.Task;
            }
            
            var controlKindSettings = myControlKindProvider.GetSettings(run);
            // The runner starts with no window, in the given working directory, and with its path
            // and arguments passed unchanged.
            var argument = new StandaloneArgument
            {
                ClrEngine = ToProfilerEngine(enginetype), FileName = runnerPath.FullPath, Arguments = runnerCommandLineArgs,
                CreateNoWindow = true, WorkingDirectory = workingDirectory.FullPath
            };
            var config = BuildUnitTestProfilingConfiguration(argument, controlKindSettings, additionalEnvironment, chainProfiler);
            return BuildProfilingTask(config);
        }

        /// <summary>
        /// NetCore20 shares the Mono branch and maps to the profiler's Mono engine; only NetCore31
        /// maps to NetCore. Any unlisted value throws ArgumentOutOfRangeException.
        /// </summary>
        private JetBrains.Profiler.Windows.Argument.ClrEngine ToProfilerEngine(ClrEngine engine)
        {
            switch (engine)
            {
                    case ClrEngine.Framework:
                        return JetBrains.Profiler.Windows.Argument.ClrEngine.Net;
                    case ClrEngine.NetCore20:
                    case ClrEngine.Mono:
                    return JetBrains.Profiler.Windows.Argument.ClrEngine.Mono;
                    case ClrEngine.NetCore31:
                        return JetBrains.Profiler.Windows.Argument.ClrEngine.NetCore;
            }

            throw new ArgumentOutOfRangeException(nameof(engine), engine, null);
        }

        /// <summary>
        /// On Windows, every engine passes. Elsewhere, NetCore31, NetCore20 and Mono pass, while
        /// any other engine, for example Framework, fails with the message set.
        /// </summary>
        private static bool ClrEngineIsSupported(ClrEngine clrEngine, out string notSupportedMessage)
        {
            notSupportedMessage = null;
            if (PlatformUtil.IsRunningUnderWindows)
            {
                return true;
            }

            if (clrEngine == ClrEngine.NetCore31)
            {
                return true;
            }

            if (clrEngine == ClrEngine.NetCore20 || clrEngine == ClrEngine.Mono)
            {
                return true;
            }

            notSupportedMessage = "Only Mono and NetCore 2.0 or more profiling is supported by dotTrace";
            return false;
        }

        private static IdeProfilingConfiguration BuildUnitTestProfilingConfiguration(IArgument argument,
            ControlKindSettings controlKindSettings,
            IDictionary<string, string> additionalEnvironment,
            Guid? chainProfiler)
        {
            // Null control-kind settings pass a null kind and endpoint through the ?. operators.
            return IdeProfilingConfiguration.CreateUnitTestConfiguration(argument, controlKindSettings?.ControlKind,
                controlKindSettings?.RemoteEndPoint, additionalEnvironment, chainProfiler);
        }

        private Task<IMeasureProfilingInstance> BuildProfilingTask(IdeProfilingConfiguration configuration)
        {
            // A per-call flag shared by the closures. It is set only after this run acquires the
            // semaphore, so the final catch releases only a slot this run actually holds.
            var slotTaken = false;
            // The wait runs free-threaded so it does not block the main thread. The lifetime is
            // checked both before and after waiting, because the launch can end while a run is
            // queued.
            var queueWaitTask = myThreading.Tasks.StartNew(Launch.Lifetime, Scheduling.FreeThreaded, async () =>
            {
                if (!Launch.Lifetime.IsAlive)
                {
                    throw new OperationCanceledException();
                }
                
                Logger.Trace($"Enter waiting for event queue");
                await mySignal.WaitAsync();
                slotTaken = true;
                Logger.Trace($"Leaving waiting for event queue");
                
                // After a cancelled edit, each run queued behind it gives up as soon as it gets
                // the slot, and the last stage's catch releases the slot again.
                if (!Launch.Lifetime.IsAlive || myLaunchWasCanceled) 
                {
                    throw new OperationCanceledException();
                }

            });
            // ContinueWith runs even when the wait faults or is cancelled, so the checks below
            // turn those outcomes into exceptions that reach the last stage's catch. This stage
            // and the last run on the guarded main-thread scheduler.
            var configurationTask = queueWaitTask.ContinueWith(waitTask =>
            {
                Logger.Trace("Preparing configuration");
                
                if (waitTask.Exception != null)
                {
                    throw waitTask.Exception;
                }

                if (waitTask.IsCanceled)
                {
                    throw new OperationCanceledException();
                }

                // The first access to Value starts the session. A null session or an ended
                // lifetime cancels the run.
                if (myActiveSession.Value == null || !Launch.Lifetime.IsAlive)
                {
                    throw new OperationCanceledException();
                }

                // The edit is requested only by the first run to get here; a null result from
                // EditProfileConfiguration is treated as the user cancelling.
                if (myEditedByUserConfiguration == null)
                {
                    myEditedByUserConfiguration = myConfigurationManager.EditProfileConfiguration(ConfigurationSource.UnitTests, configuration, "Profile Unit Tests");
                    if (myEditedByUserConfiguration == null)
                    {
                        myLaunchWasCanceled = true;
                        throw new OperationCanceledException();
                    }
                }
                
                Logger.Trace("Configuration ready");
                
                // Each run passes Clone() of the stored edit rather than the stored instance,
                // together with its own configuration.
                return myConfigurationManager.BuildProfileConfiguration(ConfigurationSource.UnitTests, myEditedByUserConfiguration.Clone(), configuration);
            }, myShellLocks.Tasks.GuardedMainThreadScheduler);

            // The last stage starts profiling. On success it keeps the slot until the profiler
            // reports that it has finished.
            return configurationTask.ContinueWith(configTask =>
            {
                try
                {
                    Logger.Trace("Running profiler");
                    if (configTask.Exception != null)
                    {
                        throw configTask.Exception;
                    }

                    if (!configTask.IsCompleted)
                    {
                        throw new OperationCanceledException();
                    }

                    if (!Launch.Lifetime.IsAlive)
                    {
                        throw new OperationCanceledException();
                    }

                    Logger.Trace("Extracting configuration");
                    ProfileConfiguration config = configTask.Result;

                    Logger.Trace("Creating profile instance");
                    // StartProfiling may return null, which is handled as a cancellation like an
                    // ended lifetime.
                    IMeasureProfilingInstance instance = myActiveSession.Value.StartProfiling(config);
                    
                    if (instance == null || !Launch.Lifetime.IsAlive)
                    {
                        throw new OperationCanceledException();
                    }

                    Logger.Trace("Adding profiling finished handler");
                    // Releasing the slot from the profilingFinished callback lets the next queued
                    // run proceed; the handler is tied to the launch lifetime.
                    instance.AddProfilerResultsHandler(Launch.Lifetime, new DelegateResultHandler(profilingFinished: getter =>
                    {
                        Logger.Trace($"Releasing signal (profilingFinished)");
                        mySignal.Release();
                    }));

                    return instance;
                }
                catch
                {
                    // Any failure in this stage, including failures carried from earlier stages,
                    // releases the slot only if this run took it. The rethrow then faults the
                    // returned task.
                    if (slotTaken)
                    {
                        Logger.Trace($"Releasing signal (catch)");
                        mySignal.Release();
                    }
                    throw;
                }
            }, myShellLocks.Tasks.GuardedMainThreadScheduler);
        }

        protected override Task<IMeasureProfilingInstance> StartMetroTestsProfiling(JetBrains.ReSharper.UnitTestFramework.Launch.IUnitTestRun run, string packageFullName)
        {
            var controlKindSettings = myControlKindProvider.GetSettings(run);
            var argument = new MetroArgument {PackageFullName = packageFullName};
            // Metro runs go through the same queue and configuration path, with no extra
            // environment and no chain profiler.
            var config = BuildUnitTestProfilingConfiguration(argument, controlKindSettings, EmptyDictionary<string, string>.Instance, default);
            return BuildProfilingTask(config);
        }
    }
}
