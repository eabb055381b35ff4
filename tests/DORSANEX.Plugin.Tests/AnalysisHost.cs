using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Armature;
using Dorsanex.Example;
using DORSANEX.Plugin.Assembler;
using DORSANEX.Plugin.Interfaces;
using DORSANEX.Plugin.Interfaces.IdeEvents;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using DORSANEX.Plugin.SolutionComponents;
using JetBrains.Application.Threading;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace DORSANEX.Plugin.Tests
{
  /// <summary>
  /// The IDE's part, as the example does it: the root scope, the thresholds component and the scope of
  /// one build configuration; sessions are started there and fed by the collector's stream writer.
  /// </summary>
  internal sealed class AnalysisHost : IDisposable
  {
    public const long Tick = 100 * 1024;
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

    private readonly LifetimeDefinition myDefinition = new LifetimeDefinition();

    public AnalysisHost(Action<Builder> registerHostComponents = null)
    {
      // This host has no main thread with a message loop: what goes to the main thread is delivered where
      // it arrives, not through the test runner's context.
      SynchronizationContext.SetSynchronizationContext(null);
      Scope = new DorsanexScope(Lifetime, new BuildMonitor(), new ShellLocks());
      Scope.Builder.Treat<ThresholdSettings>().AsInstance(Thresholds);
      registerHostComponents?.Invoke(Scope.Builder);
      Configuration = (BuildConfigurationScope) Scope.GetBuildConfigurationScope(
        new BuildConfigurationInfo {Identity = new BuildConfigurationId("Debug"), Name = "Debug"});
    }

    public Lifetime Lifetime => myDefinition.Lifetime;
    public DorsanexScope Scope { get; }
    public ThresholdSettings Thresholds { get; } = new ThresholdSettings();
    public BuildConfigurationScope Configuration { get; }

    public Session StartSession()
    {
      var started = Configuration.StartSession(new ProcessInfo("workload", Process.GetCurrentProcess().Id), false);
      var scope = (SessionScope) Configuration.Builder.Build<IReadonlyCollectionEvents<ISession>>().Single(s => s.Id == started.SessionId);
      return new Session(scope, new EventStreamWriter(Lifetime, started.Handle));
    }

    /// <summary>
    /// Waits until the session's issues are merged: the state goes back to Ready.
    /// </summary>
    public void RunToReady(Action run)
    {
      var ready = new ManualResetEventSlim();
      var processing = false;
      Configuration.Builder.Build<Interfaces.Services.IActualIssuesService>().State.Advise(Lifetime, state =>
      {
        if (state == ProcessingState.Processing) processing = true;
        else if (processing) ready.Set();
      });
      run();
      Assert(ready.Wait(Timeout), "the session did not finish");
    }

    public static void Assert(bool condition, string message)
    {
      if (!condition) throw new Xunit.Sdk.XunitException(message);
    }

    public void Dispose() => myDefinition.Terminate();

    public sealed class Session
    {
      public Session(SessionScope scope, EventStreamWriter stream)
      {
        Scope = scope;
        Stream = stream;
        Jit = new Jit(stream, typeof(Workload).Assembly.Location);
      }

      /// <summary>
      /// The header and the two modules: the workload's, with its PDB, and the core library, without.
      /// </summary>
      public void Begin()
      {
        Stream.Header(Process.GetCurrentProcess().Id);
        Stream.ModuleLoad(1, typeof(Workload).Assembly.Location, Guid.NewGuid(), System.IO.Path.ChangeExtension(typeof(Workload).Assembly.Location, ".pdb"));
        Stream.ModuleLoad(2, typeof(string).Assembly.Location, Guid.Empty, "");
      }

      public ulong LoadConcat() => Jit.Load(2, typeof(string).GetMethod(nameof(string.Concat), new[] {typeof(string), typeof(string)}), -1);

      public SessionScope Scope { get; }
      public EventStreamWriter Stream { get; }
      public Jit Jit { get; }

      public ulong Load(string workloadMethod, int statement = 1) => Jit.Load(1, typeof(Workload).GetMethod(workloadMethod), statement);

      public void Ticks(int count, bool largeObjectHeap, string typeName, params ulong[] stack)
      {
        for (var i = 0; i < count; i++)
          Stream.AllocationTick(Tick, largeObjectHeap, typeName, stack);
      }
    }

    private sealed class BuildMonitor : IBuildMonitor
    {
      public ISimpleSignal BuildStartingSignal { get; } = new SimpleSignal("BuildStarting");
    }
  }
}
