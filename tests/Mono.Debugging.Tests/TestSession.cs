/*
 * Provides a debugger session with no process behind it, plus two debugger types and an evaluation
 * context, so that core parts such as the stepper can be built in tests without launching
 * anything. Every operation that would act on a debuggee throws the same NotSupportedException.
 * Pure queries answer null, empty or false instead. Anything written to the debug or log writers
 * is collected in DebugOutput for assertions.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Debugger.Common.EnC;
using Debugger.Common.MetadataAndPdb;
using Debugger.Common.PathResolution;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Client.StartInfos;
using Mono.Debugging.Client.Threads;
using Mono.Debugging.Evaluation;

[assembly: DebuggerAssembly]

namespace Mono.Debugging.Tests
{
  public sealed class TestDebuggerType : DebuggerType
  {
    /// <summary>
    /// The one shared instance; the private constructor keeps any other from being created.
    /// </summary>
    public static readonly TestDebuggerType Instance = new TestDebuggerType();
    private TestDebuggerType() : base("Test debugger") { }
  }

  public sealed class OtherDebuggerType : DebuggerType
  {
    /// <summary>
    /// Unlike TestDebuggerType, this type passes no name to the base constructor.
    /// </summary>
    public static readonly OtherDebuggerType Instance = new OtherDebuggerType();
  }

  public sealed class TestContext : EvaluationContext
  {
    private readonly IDebuggerSessionInternal mySession;

    /// <summary>
    /// A null options argument is replaced with a fresh EvaluationOptions, so the base always
    /// receives an instance.
    /// </summary>
    public TestContext(IDebuggerSessionInternal session, EvaluationOptions options = null) : base(options ?? new EvaluationOptions())
    {
      mySession = session;
    }

    public override IDebuggerSessionInternal Session => mySession;
  }

  /// <summary>A session with no debuggee: the parts of the core that don't run the debuggee are tested through it.</summary>
  public sealed class TestSession : DebuggerSession<TestContext, object, object>
  {
    public readonly List<string> DebugOutput = new List<string>();

    public TestSession() : base(JetBrains.Util.Logger.GetLogger<TestSession>())
    {
      // Both writers drop the level, category and stderr flag and keep only the text, in call
      // order.
      DebugWriter = (level, category, message) => DebugOutput.Add(message);
      LogWriter = (isStderr, text) => DebugOutput.Add(text);
    }

    /// <summary>
    /// A new exception is made for each call, so every failing operation throws its own instance
    /// carrying the same message.
    /// </summary>
    private static Exception NoDebuggee() => new NotSupportedException("The test session has no debuggee");

    /// <summary>
    /// Queries answer with nothing rather than throwing: here no active thread, and below an empty
    /// thread list.
    /// </summary>
    public override IThread ActiveThread => null;
    public override void SetActiveThread(long id) => throw NoDebuggee();
    public override IReadOnlyList<IThread> GetThreads() => new IThread[0];
    public override void Run(DebuggerStartInfo startInfo, IDebuggerSessionOptions options) => throw NoDebuggee();
    public override void AttachToProcess(ProcessInfo proc, IDebuggerSessionOptions options) => throw NoDebuggee();
    public override void DebugDump(IDebuggerSessionOptions options, DebugDumpStartInfo startInfo) => throw NoDebuggee();
    public override void Detach() => throw NoDebuggee();
    public override void NextLine() => throw NoDebuggee();
    public override void StepLine() => throw NoDebuggee();
    public override void SmartStepLine(SmartStepIntoInfo info) => throw NoDebuggee();
    public override void NextInstruction() => throw NoDebuggee();
    public override void StepInstruction() => throw NoDebuggee();
    public override void StepOut() => throw NoDebuggee();
    public override void SetNextStatement(IUserDebugPath fileName, int line, int column, bool raiseNotification = true) => throw NoDebuggee();
    public override int SetNextStatement(int ilOffset, bool raiseNotification = true) => throw NoDebuggee();
    public override void FetchHeapClassInfos(Action<List<ManagedHeapClassInfo>> onFetched, Action<Exception> onError, CancellationToken token) => throw NoDebuggee();
    public override Task<IReadOnlyCollection<ActiveStatement>> GetActiveStatements(CancellationToken token) => throw NoDebuggee();
    public override Task<MetadataAndPdbHolderHolder> GetMetadataAndPdb(Guid mvid) => throw NoDebuggee();
    public override List<ObjectValue> GetClassInstances(string className, long from, long count) => throw NoDebuggee();
    public override void Continue() => throw NoDebuggee();
    public override void Stop() => throw NoDebuggee();
    public override void Exit() => throw NoDebuggee();
    /// <summary>
    /// There is no process info and no smart step-into info; callers get null.
    /// </summary>
    public override ProcessInfo GetProcessInfo() => null;
    public override SmartStepIntoInfo GetSmartStepIntoInfo() => null;
    public override bool ApplyDelta(EnCDelta delta, out string message) => throw NoDebuggee();
    /// <summary>
    /// Edit-and-continue pause mode is always reported as off, whatever the lifetime.
    /// </summary>
    public override bool EnabledEncPauseMode(Lifetime lifetime) => false;
  }
}
