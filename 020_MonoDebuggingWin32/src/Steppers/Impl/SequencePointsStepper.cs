/*
 * Steps by source statement: the step range runs from the sequence point at or before the current
 * IL offset to the next one, so the runtime stops at statement boundaries. Range modifiers may
 * take over the step; otherwise range listeners are told first and then the stepper runs and the
 * process resumes. When a step completes, locations with no sequence point, properties or
 * operators being skipped, or missing source files cause a step out; hidden points cause another
 * step.
 */
using System.Collections.Generic;
using JetBrains.Debugger.CorApi.ComInterop;
using Mono.Debugging.Autofac;

namespace Mono.Debugging.Win32.Steppers.Impl
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class SequencePointsStepper : IStepper
  {
    private readonly CorDebuggerSession mySession;
    private readonly CorStepper myCorStepper;
    private readonly IEnumerable<IStepRangeModifier> myStepRangeModifiers;
    private readonly IEnumerable<IStepperRangeListener> myStepperRangeListeners;

    public SequencePointsStepper(CorDebuggerSession session, CorStepper corStepper, IEnumerable<IStepRangeModifier> stepRangeModifiers, IEnumerable<IStepperRangeListener> stepperRangeListeners)
    {
      mySession = session;
      myCorStepper = corStepper;
      myStepRangeModifiers = stepRangeModifiers;
      myStepperRangeListeners = stepperRangeListeners;
    }

    public bool TryStep(StepContext ctx, bool isInto)
    {
      if (ctx.Method == null)
      {
        return false;
      }

      COR_DEBUG_STEP_RANGE? range = null;
      var seqPoints = ctx.Method.SequencePoints;
      // Finds the first sequence point after the current offset. Example: points at 0, 5 and 12
      // with the offset at 7 give the range [5, 12); an offset before the first point starts the
      // range at 0.
      for(int i = 0; i < seqPoints.Length; i++)
      {
        if (seqPoints[i].Offset > ctx.CurrentILOffset)
        {
          COR_DEBUG_STEP_RANGE b = new COR_DEBUG_STEP_RANGE()
          {
            startOffset = (uint) (i == 0 ? 0 : seqPoints[i - 1].Offset),
            endOffset = (uint)seqPoints[i].Offset,
          };
          range = b;
          break;
        }
      }
      // Past the last point the range runs to uint.MaxValue, the end of the method;
      // ReturnValueManager reads this marker as a step out.
      if (range == null && seqPoints.Length != 0)
      {
        COR_DEBUG_STEP_RANGE val = new COR_DEBUG_STEP_RANGE()
        {
          startOffset = (uint) seqPoints[seqPoints.Length - 1].Offset,
          endOffset = uint.MaxValue,
        };
        range = val;
      }

      if (range.HasValue)
      {
        var rangeValue = range.Value;
        foreach (var stepRangeModifier in myStepRangeModifiers)
        {
          // The first modifier that performs the step itself ends the method, so listeners and the
          // default step are skipped.
          if (stepRangeModifier.ModifyAndTryStep(ctx, ref rangeValue))
            return true;
        }
        
        foreach (var stepperRangeListener in myStepperRangeListeners)
        {
          stepperRangeListener.BeforeStepRange(ctx, isInto, rangeValue);
        }
      
        ctx.Stepper.StepRange(isInto, new[] {rangeValue});
      }
      else
      {
        // If there are no line info, just step and wait.
        ctx.Stepper.StepRange(isInto, new COR_DEBUG_STEP_RANGE[] { });
      }
      
      ctx.Process.ContinueAllThreads(null);
      return true;
    }

    public bool TryStepComplete(StepContext ctx, CorDebugStepReason stepReason)
    {
      var st = myCorStepper.GetSteppingState(ctx.Thread);
      bool outInto = mySession.Options.EnableExternalSourceDebug && (stepReason == CorDebugStepReason.STEP_CALL || stepReason == CorDebugStepReason.STEP_RETURN);
      var sourceLink = CorBacktrace.GetSequencePoint(mySession, ctx.Frame, outInto);
      // No sequence point here means no source to stop at, so the stepper leaves the method with
      // AutoStepInto set and the process continues.
      if (sourceLink == null)
      {
        st.AutoStepInto = true;
        ctx.Stepper.StepOut_();
        ctx.Process.ContinueAllThreads(null);
        return true;
      }

      if (mySession.Options.StepOverPropertiesAndOperators || mySession.IsCompilerGenerated(ctx.MethodInfo))
      {
        if (mySession.IsPropertyOrOperatorMethod(ctx.MethodInfo) && stepReason == CorDebugStepReason.STEP_CALL)
        {
          st.AutoStepInto = true;
          ctx.Stepper.StepOut_();
          ctx.Process.ContinueAllThreads(null);
          return true;
        }
      }

      if (mySession.Options.IgnoreMissingSourceFileLocations && !mySession.Options.EnableExternalSourceDebug)
      {
        if (!mySession.CheckCurrentLocationExists(sourceLink.Document.URL))
        {
          st.AutoStepInto = true;
          ctx.Stepper.StepOut_();
          ctx.Process.ContinueAllThreads(null);
          return true;
        }
      }

      if (sourceLink.IsHidden)
      {
        // Hidden points are stepped through again, stepping into when the step arrived via a call.
        myCorStepper.DoStep(ctx.Thread, ctx.Stepper, stepReason == CorDebugStepReason.STEP_CALL);
        return true;
      }

      // False leaves the stop as it is for the caller.
      return false;
    }

    public bool TryStepOut(StepContext ctx)
    {
      return false;
    }
  }
}
