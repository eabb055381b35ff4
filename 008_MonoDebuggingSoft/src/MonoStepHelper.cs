/*
 * Listens for step-over and step-into requests and, after each step completes, may issue another
 * step of the same kind. Init captures the starting sequence point and stack depth.
 * TryStepComplete keeps stepping while the point is hidden, is missing with no source, or is
 * unchanged at the same depth. Cancel resets the state, including on a debugger break. Sequence
 * points come first from an external source, otherwise from the module's symbol reader, and Mdb
 * readers use merged points cached per module and method token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Debugger.Common;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.Utils;
using JetBrains.Annotations;
using JetBrains.Util;
using JetBrains.Util.Caches;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend.CallStacks;
using Mono.Debugging.Client;
using Mono.Debugging.Client.CallStacks;
using Mono.Debugging.Client.Steppers;
using Mono.Debugging.Soft.MdbSymbols;
using Mono.Debugging.Soft.Steppers;
using Mono.Debugger.Soft;
using StackFrame = Mono.Debugger.Soft.StackFrame;

namespace Mono.Debugging.Soft
{
  /// <summary>
  /// Mono has some problems with the line mapping when the debugged method steps through methods that are out of the file of the current method.
  /// This little step handler try to work over the problem with restepping until we end up in the real position.
  /// When a step is done, we check if the new position is reachable by the user. If yes, we step no more.
  /// Otherwise we step again and check the same again.
  /// </summary>
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class MonoStepHelper : IStepListener<ThreadMirror, SoftStepContext>,
    IStepHandler<ThreadMirror, SoftAfterStepState, SoftStepContext>
  {
    private readonly SoftDebuggerSession mySession;
    private readonly ILogger myLogger;
    /// <summary>
    /// True between a successful Init and Cancel. While it is false, TryStepComplete ignores step
    /// results.
    /// </summary>
    private bool myIsActivated;
    private bool myIsStepInto;
    [CanBeNull] private IManagedSequencePoint myManagedSequencePoint;
    /// <summary>
    /// Merged points keyed by module version id and method token, created with size 1024.
    /// </summary>
    [NotNull] private readonly DirectMappedCache<MethodInfo, IReadOnlyList<IManagedSequencePoint>> myMergedSequencePointsCache;
    public int Priority { get; } = 50;
    /// <summary>
    /// -1 means no step is in progress; otherwise this holds the call stack depth when stepping
    /// began.
    /// </summary>
    private int myFrameCount = -1;

    public MonoStepHelper(SoftDebuggerSession session, ILogger logger)
    {
      mySession = session;
      myLogger = logger;
      myMergedSequencePointsCache = new DirectMappedCache<MethodInfo, IReadOnlyList<IManagedSequencePoint>>(1024, MethodInfo.MethodInfoEqualityComparer.Instance);
    }

    /// <summary>
    /// Returns false when the point is missing and the top frame is absent or has a symbol url. A
    /// hidden point, or a missing one with no source, means step again. A visible point means step
    /// again only if it equals the starting point at the same depth.
    /// </summary>
    bool ShouldMakeStep([NotNull] ICallStack callStack, IManagedSequencePoint? managedSequencePoint)
    {
      if (managedSequencePoint == null)
      {
        myLogger.Trace("Sequence point is null");

        var frame = callStack.TopFrame;
        if (frame == null)
          return false;
        myLogger.Trace("Top frame is not soft debugger frame");

        if (!frame.Properties.SourceLocation.SymbolUrl.IsNullOrEmpty())
          return false;
        myLogger.Trace("frame source location is empty");
      }

      myLogger.Trace($"Sequence point is null: {managedSequencePoint == null}, sequence point is hidden: " +
                     $"{managedSequencePoint?.IsHidden ?? false}, Backtrace frame count: {callStack.FrameCount}, start frame count: {myFrameCount}");

      if (managedSequencePoint != null && !managedSequencePoint.IsHidden)
        return managedSequencePoint.ToString() == myManagedSequencePoint?.ToString() && callStack.FrameCount == myFrameCount;

      return true;
    }

    [CanBeNull]
    IManagedSequencePoint GetCurrentManagedSequencePoint([NotNull] ICallStack callStack)
    {
      // The cast expects the call stack's frames to wrap soft debugger stack frames.
      var topFrame = (IStackFrame<StackFrame>)callStack.TopFrame;
      return topFrame == null ? null : GetCurrentManagedSequencePoint(topFrame.Frame);
    }

    public IManagedSequencePoint GetCurrentManagedSequencePoint(StackFrame stackFrame)
    {
      // An externally supplied point takes precedence over the module's own symbols.
      var externalSequencePoint = mySession.GetExternalManagedSequencePoint(stackFrame, false, false);
      if (externalSequencePoint != null)
        return externalSequencePoint;

      var method = stackFrame.Method;
      var module = method.DeclaringType.Module;
      var moduleInfo = mySession.AppDomainsManager.GetOrCreateModuleInfo(module);
      var reader = GetReader(moduleInfo);
      if (reader == null)
        return null;

      var managedSequencePoints = GetManagedSequencePoints(reader, method);
      if (managedSequencePoints == null)
        return null;

      // Picks the last point, in list order, whose offset is at or before the frame's IL offset.
      // For example, points at 0, 5 and 12 with offset 9 give the one at 5.
      return managedSequencePoints.LastOrDefault(x => x.Offset <= stackFrame.ILOffset);
    }

    [CanBeNull]
    IEnumerable<IManagedSequencePoint> GetManagedSequencePoints([NotNull] IManagedSymbolReader reader,
      [NotNull] MethodMirror methodMirror)
    {
      var method = reader.GetMethod((uint)methodMirror.MetadataToken);
      if (method == null)
        return null;

      // Non-Mdb readers return the symbol method's points as is; Mdb readers get merged points.
      if (reader is not ManagedMdbSymbolReader)
        return method.SequencePoints;

      return GetMergedSequencePoints(methodMirror, method);
    }

    [NotNull]
    private IEnumerable<IManagedSequencePoint> GetMergedSequencePoints([NotNull] MethodMirror methodMirror,
      [NotNull] IManagedSymbolMethod symbolMethod)
    {
      var module = methodMirror.DeclaringType.Module;
      var methodInfo = new MethodInfo(mvid: module.ModuleVersionId, token: symbolMethod.Token);

      // While a managed debugger is attached to this process, the cache is bypassed and points are
      // recomputed on every call.
      return System.Diagnostics.Debugger.IsAttached ? GetMergedSequencePoints(symbolMethod, module) : myMergedSequencePointsCache.GetOrCreate(methodInfo,
        _ => GetMergedSequencePoints(symbolMethod, module));
    }

    private IReadOnlyList<IManagedSequencePoint> GetMergedSequencePoints([NotNull] IManagedSymbolMethod symbolMethod,
      ModuleMirror module)
    {
      var moduleInfo = mySession.AppDomainsManager.GetOrCreateModuleInfo(module);
      var metadata = moduleInfo.Metadata;
      // Without module metadata, or when merging returns null, the raw symbol points are used.
      return metadata?.GetMergedSequencePoints(symbolMethod) ?? symbolMethod.SequencePoints;
    }

    [CanBeNull]
    private IManagedSymbolReader GetReader(SoftDebuggerAppDomainsInfo.SoftDebuggerModuleInfo moduleInfo)
    {
      var reader = moduleInfo.Reader;

      if (reader != null)
        return reader;

      // A module with no reader of its own gets one only when external source debugging is on. It
      // is looked up by assembly location and module version id.
      if (!mySession.Options.EnableExternalSourceDebug)
        return null;

      var path = FileSystemPath.TryParse(moduleInfo.Module.Assembly.Location);
      return mySession.DebugDataProvider.GetSymbolReader(path, moduleInfo.Mvid, false);
    }

    public bool TryStepComplete(SoftAfterStepState ctx)
    {
      if (!myIsActivated)
        return false;

      myLogger.Trace("Mono step helper is activated");

      // An empty stack returns without cancelling, so the helper stays active.
      if (ctx.CallStack.FrameCount == 0)
        return false;

      var managedSequencePoint = GetCurrentManagedSequencePoint(ctx.CallStack);

      if (ShouldMakeStep(ctx.CallStack, managedSequencePoint))
      {
        myLogger.Trace("Decided to continue stepping");

        // Repeats the kind of step that started the sequence; returning true reports that stepping
        // continues.
        if (myIsStepInto)
          mySession.StepLine();
        else
          mySession.NextLine();

        return true;
      }

      myLogger.Trace("Deactivate mono step helper");
      // Stepping ends here, and the state is reset so the next step request starts fresh.
      Cancel();

      return false;
    }

    public void Cancel()
    {
      myIsActivated = false;
      myManagedSequencePoint = null;
      myFrameCount = -1;
    }

    bool Init()
    {
      // An active helper is not re-initialized. The original start point and depth are kept, and
      // the callers leave the step kind unchanged.
      if (myIsActivated)
        return false;

      // With external source debugging off, the helper stays inactive and its state is cleared.
      if (!mySession.Options.EnableExternalSourceDebug)
      {
        Cancel();
        return false;
      }

      var topFrame = mySession.ActiveThread?.CallStack;
      if (topFrame == null)
        return false;

      myManagedSequencePoint = GetCurrentManagedSequencePoint(topFrame);
      myIsActivated = true;
      myFrameCount = topFrame.FrameCount;
      return true;
    }

    /// <summary>
    /// Step out and smart step into never activate the helper.
    /// </summary>
    public void BeforeStepOut(SoftStepContext stepContext)
    {
    }

    public void BeforeStepOver(SoftStepContext stepContext)
    {
      if (!Init())
        return;
      myIsStepInto = false;
    }

    public void BeforeSmartStepInto(SmartStepIntoInfo smartStepIntoInfo)
    {
    }

    /// <summary>
    /// A break stops any stepping the helper was driving.
    /// </summary>
    public void OnDebuggerBreak()
    {
      Cancel();
    }

    public void BeforeStepInto(SoftStepContext stepContext)
    {
      myLogger.Trace("Trying to init Mono step helper");
      var result = Init();
      if (!result)
        return;

      myIsStepInto = true;
    }

    /// <summary>
    /// Identifies a method across modules by module version id and metadata token. Equality and
    /// hashing both go through the shared comparer.
    /// </summary>
    internal struct MethodInfo
    {
      public Guid Mvid;
      public uint Token;

      public MethodInfo(Guid mvid, uint token)
      {
        Mvid = mvid;
        Token = token;
      }

      public bool Equals(MethodInfo other)
        => MethodInfoEqualityComparer.Instance.Equals(this, other);

      public override bool Equals(object obj)
        => obj is MethodInfo other && Equals(other);

      public override int GetHashCode()
        => MethodInfoEqualityComparer.Instance.GetHashCode(this);

      internal sealed class MethodInfoEqualityComparer : IEqualityComparer<MethodInfo>
      {
        public static IEqualityComparer<MethodInfo> Instance { get; } = new MethodInfoEqualityComparer();

        public bool Equals(MethodInfo x, MethodInfo y)
          => x.Mvid.Equals(y.Mvid) && x.Token == y.Token;

        public int GetHashCode(MethodInfo obj)
          => obj.Mvid.GetHashCode() * 397 ^ (int)obj.Token;
      }
    }
  }
}
