/*
 * Captures a thread's state right after a soft-debugger step event, together with the step request
 * that caused it, its call stack and its top frame, and answers the generic stepping logic's
 * questions about it. The step depth and size come from the stored request, and CreateStepContext
 * turns them into a SoftStepContext for a follow-up step. Step-through and continue decisions
 * depend on the frame's method, its custom attributes, the session options and the runtime
 * protocol version.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Mono.Debugger.Soft;
using Mono.Debugging.Backend.CallStacks;
using Mono.Debugging.Client.CallStacks;
using Mono.Debugging.Client.Steppers;

namespace Mono.Debugging.Soft.Steppers
{
  public class SoftAfterStepState : AfterStepState<ThreadMirror, SoftStepContext>
  {
    private readonly StepEventRequest myStepEventRequest;
    
    public SoftDebuggerSession Session { get; }
    
    public MethodMirror Method { get; }

    public ICallStack CallStack { get; }
    
    public IStackFrame<StackFrame> StackFrame { get; }

    public SoftAfterStepState(
        ThreadMirror thread,
        StepEventRequest stepEventRequest,
        ICallStack callStack,
        [CanBeNull] IStackFrame<StackFrame> stackFrame,
        SoftDebuggerSession session)
      : base(session.ThreadsManager.GetThread(thread))
    {
      myStepEventRequest = stepEventRequest;
      Session = session;
      CallStack = callStack;
      StackFrame = stackFrame;
      // Null when there is no frame or the frame has no method; IsValid is then false and both
      // step checks return false.
      Method = stackFrame?.Frame?.Method;
    }

    public override bool HasQueuedCallbacks(ThreadMirror thread) => false;

    public override void ContinueAllThreads()
    {
      Session.Resume();
    }

    public override bool IsValid() => Method != null;

    public override bool ContinueOnStepIn()
    {
      // Custom attributes are read only from protocol 2.21 on, so older runtimes never continue on
      // step in.
      if (!Session.VirtualMachine.Version.AtLeast(2, 21) || Method == null)
        return false;

      foreach (var attr in Method.GetCustomAttributes(false))
      {
        // Attributes are matched by the full name of their constructor's declaring type, not by a
        // loaded type.
        if (attr.Constructor.DeclaringType.FullName == "System.Diagnostics.DebuggerStepperBoundaryAttribute")
          return true;
      }

      return false;
    }

    public override bool ShouldStepThrough()
    {
      if (Method == null)
        return false;
      // With project-assemblies-only set, any method outside user assemblies is stepped through
      // before attributes are looked at.
      if (Session.Options.ProjectAssembliesOnly && !Session.IsUserAssembly(Method.DeclaringType.Assembly))
        return true;

      // From 2.30 on, the method is not stepped through here and no attribute is checked.
      if (Session.VirtualMachine.Version.AtLeast(2, 30))
        return false;

      if (Session.VirtualMachine.Version.AtLeast(2, 21))
      {
        foreach (var attr in Method.GetCustomAttributes(false))
        {
          switch (attr.Constructor.DeclaringType.FullName)
          {
            case "System.Diagnostics.DebuggerHiddenAttribute":
              return true;
            case "System.Diagnostics.DebuggerStepThroughAttribute":
              return true;
            case "System.Diagnostics.DebuggerNonUserCodeAttribute":
              // DebuggerNonUserCode counts only when project-assemblies-only is set; the first
              // matching attribute decides.
              return Session.Options.ProjectAssembliesOnly;
          }
        }
      }

      // Since DebuggerNonUserCode attribute is not inherited, we need to check the declaring type

      if (!Session.Options.ProjectAssembliesOnly)
        return false;

      // Reached only with project-assemblies-only set and a runtime older than 2.30, so a match
      // here always returns true.
      foreach (var attr in Method.DeclaringType.GetCustomAttributes(false))
      {
        if (attr.Constructor.DeclaringType.FullName == "System.Diagnostics.DebuggerNonUserCodeAttribute")
          return Session.Options.ProjectAssembliesOnly;
      }

      return false;
    }

    public override long GetThreadId() => Thread.Id;

    public override IEnumerable<CallStackElementShortInfo> EnumerateCallStackElements()
    {
      foreach (var frame in CallStack.Frames)
      {
        // Frames of other types are skipped; the method token and IL offset are cast to uint.
        if (frame is IStackFrame<StackFrame> f)
          yield return new CallStackElementShortInfo((uint)f.Frame.Method.MetadataToken, (uint)f.Frame.ILOffset, f.Properties.MethodName);
      }
    }

    public override bool IsStepOut() => myStepEventRequest.Depth == StepDepth.Out;

    public override bool IsStepIn() => myStepEventRequest.Depth == StepDepth.Into;

    /// <summary>
    /// Reuses the thread and size of the request that produced this state, so a follow-up step
    /// keeps the same granularity.
    /// </summary>
    public override SoftStepContext CreateStepContext() 
      => new SoftStepContext(myStepEventRequest.Thread, myStepEventRequest.Size, Session);

    public override string ToString()
    {
      return $"Thread id: {Thread.Id}, " 
             + $"Depth: {myStepEventRequest.Depth}, "
             + $"Method: {Method?.FullName}";
    }
  }
}
