/*
 * Carries out step into, over and out by creating a runtime step request on the given thread,
 * enabling it, recording it as the active request and resuming the session. The active request
 * lives in one field: RegisterStepRequest overwrites it, and UnregisterStepRequest hands it over
 * and clears it, so a second call returns null. Failures while building, enabling or resuming are
 * written to the debugger output and logged, not thrown to the caller. SoftStepContext carries the
 * thread, the step size and the cached debugger thread id for each step.
 */
using System.Linq;
using JetBrains.Util;
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client.Steppers;
using Mono.Debugging.Soft.Utils;

namespace Mono.Debugging.Soft.Steppers
{
  [DebuggerSessionComponent(typeof(SoftDebuggerType))]
  public class SoftStepper : Stepper<ThreadMirror, SoftAfterStepState, SoftStepContext>
  {
    private readonly SoftDebuggerSession mySession;
    private StepEventRequest myActiveStepEventRequest;

    public SoftStepper(ILogger logger, SoftDebuggerSession session) 
      : base(logger, session, MirrorEqualityComparer<ThreadMirror>.Instance)
    {
      mySession = session;
    }

    protected override ThreadMirror[] GetActiveThreads()
    {
      // The active threads are exactly the keys currently in SteppingStates.
      return SteppingStates.Keys.ToArray();
    }

    protected override void OnDeactivateThread(ThreadMirror thread)
    {
    }

    protected override void DoStepInto(SoftStepContext stepContext)
    {
      Step(StepDepth.Into, stepContext.Size, stepContext.Thread);
    }

    protected override void DoStepOver(SoftStepContext stepContext)
    {
      Step(StepDepth.Over, stepContext.Size, stepContext.Thread);
    }

    protected override void DoStepOut(SoftStepContext stepContext)
    {
      Step(StepDepth.Out, stepContext.Size, stepContext.Thread);
    }

    protected override void TryLeaveIgnoredFrame(SoftStepContext stepContext)
    {
      // Leaving an ignored frame is done as one more step into with the same context.
      DoStepInto(stepContext);
    }

    public void RegisterStepRequest(StepEventRequest stepEventRequest)
    {
      myActiveStepEventRequest = stepEventRequest;
    }

    public StepEventRequest UnregisterStepRequest()
    {
      var stepEventRequest = myActiveStepEventRequest;
      myActiveStepEventRequest = null;
      return stepEventRequest;
    }

    private void Step(StepDepth depth, StepSize size, ThreadMirror currentThread)
    {
      // With external source debugging on, any requested size is replaced for every depth.
      if (mySession.Options.EnableExternalSourceDebug) 
        size = StepSize.Min; // min is instruction
  
      try
      {
        var request = mySession.VirtualMachine.CreateStepRequest(currentThread);
        request.Depth = depth;
        request.Size = size;
        // Static constructors and DebuggerHidden or DebuggerStepThrough methods are filtered on
        // every request; DebuggerNonUserCode is added only for project-assemblies-only.
        request.Filter = StepFilter.StaticCtor | StepFilter.DebuggerHidden | StepFilter.DebuggerStepThrough;
        
        if (mySession.Options.ProjectAssembliesOnly)
          request.Filter |= StepFilter.DebuggerNonUserCode;
        var assemblyFilters = mySession.AssemblyFilters;
        // A null or empty filter list leaves AssemblyFilter unset.
        if (assemblyFilters != null && assemblyFilters.Count > 0)
          request.AssemblyFilter = assemblyFilters;
        try
        {
          request.Enabled = true;
        }
        catch (System.NotSupportedException)
        {
          // Before 2.19 the error is ignored and the step goes on to register and resume; from
          // 2.19 on the rethrow lands in the general catch below, so nothing is registered.
          if (mySession.VirtualMachine.Version.AtLeast(2, 19))
          {
            throw;
          }
        }
        
        // Registered before Resume so the request is already recorded when the thread runs.
        RegisterStepRequest(request);
        mySession.Resume();
      }
      catch (CommandException e)
      {
        string msg;
        // Known error codes get short texts and others use the enum name; either way the step is
        // reported and logged, and no exception leaves this method.
        switch (e.ErrorCode)
        {
          case ErrorCode.INVALID_FRAMEID:
            msg = "invalid frame id";
            break;
          case ErrorCode.NOT_SUSPENDED:
            msg = "VM not suspended";
            break;
          case ErrorCode.ERR_UNLOADED:
            msg = "AppDomain has been unloaded";
            break;
          case ErrorCode.NO_SEQ_POINT_AT_IL_OFFSET:
            msg = "no sequence point at the specified IL offset";
            break;
          default:
            msg = e.ErrorCode.ToString();
            break;
        }
        mySession.OnDebuggerOutput(true, "Step request failed: " + msg + ".");
        Logger.Error(e, "Step request failed");
      }
      catch (System.Exception e)
      {
        // Exceptions can happen in cases when the request has been invalidated by an evaluation.
        mySession.OnDebuggerOutput(true, "Step request failed: " + e.Message);
        Logger.Error(e, "Step request failed");
      }
    }
  }
  
  public class SoftStepContext : StepContext<ThreadMirror>
  {
    private readonly long myThreadId;
    
    public StepSize Size { get; }

    public SoftStepContext(ThreadMirror threadMirror, StepSize size, SoftDebuggerSession session) : base(threadMirror)
    {
      Size = size;
      // The debugger thread id is looked up once here and cached for GetThreadId.
      myThreadId = threadMirror.GetDebuggerThread(session).Id;
    }

    public override long GetThreadId() => myThreadId;
  }
}
