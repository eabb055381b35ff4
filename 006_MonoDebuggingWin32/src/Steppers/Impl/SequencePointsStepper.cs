/*
 * Carries out step into and step over by sequence-point ranges on CorDebug steppers, and decides
 * after each step whether to stop or keep going. Both step kinds step across the current sequence
 * point's range, or pass an empty range when none is known, and then resume all threads. When a
 * step completes, TryStepComplete looks up the sequence point where execution landed. It either
 * starts a further step, by stepping out with AutoStepInto set or by stepping again over a hidden
 * point, and returns true, or it returns false to keep the stop. Step out is never handled here.
 */
using System;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.Utils;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client.Steppers;
using Mono.Debugging.Win32.Utils;

namespace Mono.Debugging.Win32.Steppers.Impl
{
    [DebuggerSessionComponent(typeof(CorDebuggerType))]
    public class SequencePointsStepper : IAdditionalStepper<ICorDebugThread, CorStepContext>, IStepHandler<ICorDebugThread, CorAfterStepState, CorStepContext>
    {
        private readonly CorDebuggerSession mySession;
        private readonly CorStepper myCorStepper;
        private readonly ILogger myLogger;

        public int Priority { get; } = 50;

        public SequencePointsStepper(CorDebuggerSession session, CorStepper corStepper, ILogger logger)
        {
            mySession = session;
            myCorStepper = corStepper;
            myLogger = logger;
        }

        public bool TryStepInto(CorStepContext stepContext) =>
            TryStep(stepContext, isInto: true);

        public bool TryStepOver(CorStepContext stepContext) =>
            TryStep(stepContext, isInto: false);

        public bool TryStep(CorStepContext stepContext, bool isInto)
        {
            // The step stops once execution leaves the current sequence point's range.
            if (stepContext.CurrentSequencePoint != null)
            {
                var range = stepContext.CurrentSequencePoint.Value;
                stepContext.Stepper.StepRange(isInto, new[] {range});
            }
            else
            {
                myLogger.Trace("Unable to evaluate step range.");
                stepContext.Stepper.StepRange(isInto, Array.Empty<COR_DEBUG_STEP_RANGE>());
            }

            // The step only takes effect after the process resumes, and true reports the request
            // as handled.
            stepContext.Process.ContinueAllThreadsWithTimeStamp(mySession);
            return true;
        }

        public bool TryStepComplete(CorAfterStepState state)
        {
            var steppingState = myCorStepper.GetSteppingState(state.Thread.Thread);
            var reason = state.StepReason;
            // Mapped sequence points are used only with external source debugging on, and only
            // after entering or returning from a call.
            var useMappedSp = mySession.Options.EnableExternalSourceDebug &&
                (reason == CorDebugStepReason.STEP_CALL
                || reason == CorDebugStepReason.STEP_RETURN);
            var sequencePoint = state.Frame.GetSequencePoint(true, mySession, useMappedSp);
            // With no usable sequence point the thread steps out and resumes, and AutoStepInto is
            // set on its stepping state.
            if (sequencePoint == null)
            {
                myLogger.Trace("Failed to find appropriate sequence point, step out");
                steppingState.AutoStepInto = true;
                state.Stepper.StepOut_();
                state.Process.ContinueAllThreadsWithTimeStamp(mySession);
                return true;
            }

            if (mySession.Options.StepOverPropertiesAndOperators || mySession.IsCompilerGenerated(state.MethodInfo))
            // 'step over properties and operators' control mean that we should step out instead of full stepping into such functions
            // 'step over properties and operators' control is also means that we should step out instead of step in functions processed with DebuggerHidden,
            // CompilerGenerated attributes and display class types
            {
                // Step out only when a call lands in a property or operator method, and only if
                // that option is on or the method is compiler-generated.
                if (mySession.IsPropertyOrOperatorMethod(state.MethodInfo) && reason == CorDebugStepReason.STEP_CALL)
                {
                    myLogger.Trace("StepOverPropertiesAndOperators, or is compiler generated method or property, step out");
                    steppingState.AutoStepInto = true;
                    state.Stepper.StepOut_();
                    state.Process.ContinueAllThreads();
                    return true;
                }
            }
            // A location whose source file does not exist is stepped out of when external source
            // debugging is off.
            if (!mySession.Options.EnableExternalSourceDebug && !DebugPathsUtils.Exists(sequencePoint.Document.Url))
            {
                myLogger.Trace($"Current location doesn't exist: {sequencePoint.Document.Url}, ignoring missing source file locations and external source debug is disabled");
                steppingState.AutoStepInto = true;
                state.Stepper.StepOut_();
                state.Process.ContinueAllThreads();
                return true;
            }
            // Landing on a hidden point repeats the step: a normal step or a return steps over
            // again, and a call steps into again. Any other reason logs a warning and keeps the
            // stop.
            if (sequencePoint.IsHidden)
            {
                myLogger.Trace($"Stepping over hidden sequence points");
                switch (reason)
                {
                    case CorDebugStepReason.STEP_NORMAL:
                    case CorDebugStepReason.STEP_RETURN:
                        myCorStepper.StepOver(state.CreateStepContext());
                        break;
                    case CorDebugStepReason.STEP_CALL:
                        myCorStepper.StepInto(state.CreateStepContext());
                        break;
                    default:
                        myLogger.Warn($"Unexpected type of {nameof(CorDebugStepReason)}: {reason}");
                        return false;
                }
                return true;
            }
            // A visible sequence point with reachable source ends the step here.
            return false;
        }

        /// <summary>
        /// Returning false always leaves step out to other steppers.
        /// </summary>
        public bool TryStepOut(CorStepContext context) =>
            false;
    }
}
