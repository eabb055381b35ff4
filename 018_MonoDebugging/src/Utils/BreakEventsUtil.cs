/*
 * Enables and disables break events, and decides whether execution should resume when a breakpoint
 * or catchpoint is hit. ShouldContinueOnBreakEvent dispatches on the event type. Breakpoints then
 * pass through a fixed chain: thread filter, hit count, condition expression, and finally hit
 * actions (custom action, trace output, trace expression) before VerifyBreakActionOnHit gives the
 * last word. Each check returns true to mean "continue", and the first true ends the chain, so
 * later checks and their side effects (evaluation, logging, stored values) run only when every
 * earlier one said "stop".
 */
using System;
using JetBrains.Annotations;
using JetBrains.Util;
using Mono.Debugging.Client;
using Mono.Debugging.Client.Breakpoints;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Evaluation.EvaluatorExceptions;

namespace Mono.Debugging.Utils
{
    public static class BreakEventsUtil
    {
        #region public members

        /// <summary>
        /// Sets <see cref="BreakEvent.Enabled"/> to <see langword="true"/>.
        /// </summary>
        public static void Enable(this BreakEvent breakEvent)
        {
            breakEvent.Enabled = true;
        }

        /// <summary>
        /// Sets <see cref="BreakEvent.Enabled"/> to <see langword="false"/>.
        /// </summary>
        public static void Disable(this BreakEvent breakEvent)
        {
            breakEvent.Enabled = false;
        }

        /// <summary>
        /// Sets <see cref="IBindingBreakEvent{T}.Enabled"/> to <see langword="true"/>.
        /// </summary>
        public static void Enable<T>(this IBindingBreakEvent<T> bindingBreakEvent)
        {
            bindingBreakEvent.Enabled = true;
        }

        /// <summary>
        /// Sets <see cref="IBindingBreakEvent{T}.Enabled"/> to <see langword="false"/>.
        /// </summary>
        public static void Disable<T>(this IBindingBreakEvent<T> bindingBreakEvent)
        {
            bindingBreakEvent.Enabled = false;
        }

        /// <summary>
        /// Returns <see langword="true"/> if we should continue execution on this breakpoint.
        /// (For example if hit count is not reached).
        /// Increments hit count.
        /// May evaluate condition expression.
        /// May log hit information.
        /// </summary>
        public static bool ShouldContinueOnBreakEvent<TModule>(
            [NotNull] this BreakEventInfo<TModule> breakEventInfo,
            long threadId,
            [NotNull] IDebuggerSessionInternal session,
            [NotNull] Func<EvaluationExpression, string> evaluateExpression,
            [NotNull] ILogger logger,
            bool inMyCode = true
        )
        {
            // Only Breakpoint and Catchpoint are handled; any other BreakEvent type throws instead
            // of silently continuing.
            switch (breakEventInfo.BreakEvent)
            {
                case Breakpoint breakpoint:
                    return breakpoint.ShouldContinueOnBreakpoint(threadId, breakEventInfo, session, evaluateExpression, logger);
                case Catchpoint catchpoint:
                    return catchpoint.ShouldContinueOnCatchpoint(inMyCode, logger);
                default:
                    throw new InvalidOperationException("Unknow BreakEvent");
            }
        }

        #endregion

        #region private members

        /// <returns>
        /// <see langword="true"/> if we should continue on this breakpoint.
        /// (For example if hit count not reached)
        /// </returns>
        public static bool ShouldContinueOnBreakpoint<TModule>(
            [NotNull] this Breakpoint breakpoint,
            long threadId,
            [NotNull] BreakEventInfo<TModule> breakEventInfo,
            [NotNull] IDebuggerSessionInternal session,
            [NotNull] Func<EvaluationExpression, string> evaluateExpression,
            [NotNull] ILogger logger
        )
        {
            // A ThreadIdToStop of zero or less means any thread may stop here. For example, with
            // ThreadIdToStop 5 and threadId 7 execution continues. This test runs before the hit
            // count, so hits on other threads are not counted.
            if (breakpoint.ThreadIdToStop > 0 && threadId != breakpoint.ThreadIdToStop)
            {
                logger.Trace($"Breakpoint {breakpoint} thread id to stop: {breakpoint.ThreadIdToStop}, current thread id is {threadId}. Continue.");
                return true;
            }
            // CheckHitCount increments the counter as a side effect, so it must run exactly once
            // per qualifying hit. Because it comes before the condition, a hit is counted even if
            // the condition later says continue.
            if (breakEventInfo.CheckHitCount())
            {
                logger.Trace($"Breakpoint {breakpoint} hit count is not reached. Continue.");
                return true;
            }
            // Reached only once the hit count is satisfied, so the condition is evaluated in the
            // debuggee only from then on.
            if (breakpoint.CheckConditionExpression(breakEventInfo, session, evaluateExpression))
            {
                logger.Trace($"Breakpoint {breakpoint} condition expression '{breakpoint.ConditionExpression}' is false. Continue.");
                return true;
            }

            // Only a breakpoint that passed the thread, hit-count and condition checks runs its
            // hit actions.
            return breakpoint.CheckHitAction(breakEventInfo, session, evaluateExpression);
        }

        /// <returns>
        /// <see langword="true"/> if we should continue on this catchpoint.
        /// (For example <paramref name="inMyCode"/> is <see langword="false"/>,
        /// and <see cref="Catchpoint.JustMyCode"/> is <see langword="true"/>.)
        /// </returns>
        public static bool ShouldContinueOnCatchpoint([NotNull] this Catchpoint catchpoint, bool inMyCode, ILogger logger)
        {
            // Exceptions outside user code are ignored for JustMyCode catchpoints without
            // consulting VerifyBreakActionOnHit.
            if (catchpoint.JustMyCode && !inMyCode)
            {
                logger.Trace($"{catchpoint} is only for exceptions in my code, continue on catchpoint.");
                return true;
            }

            var continueResult = catchpoint.VerifyBreakActionOnHit();
            if (continueResult)
                logger.Trace($"{catchpoint} break condition is not fulfilled, continue.");
            return continueResult;
        }

        /// <returns>
        /// <see langword="true"/> if we should contiune on this breakpoint.
        /// </returns>
        private static bool CheckHitAction<TModule>(
            [NotNull] this Breakpoint breakpoint,
            [NotNull] BreakEventInfo<TModule> breakEventInfo,
            [NotNull] IDebuggerSessionInternal session,
            [NotNull] Func<EvaluationExpression, string> evaluateExpression)
        {
            // A custom action that asks to continue ends processing here, so no trace output is
            // produced and no trace expression is evaluated for that hit.
            if (breakpoint.CheckCustomAction(breakEventInfo))
                return true;

            var log = "";

            // HitAction is a flag set; any combination of PrintTrace, PrintFullTrace and
            // PrintExpression can apply on the same hit.
            if ((breakpoint.HitAction & HitAction.PrintTrace) != 0)
                log += $"Breakpoint reached: {breakpoint.FileName} : {breakpoint.Line} {Environment.NewLine}";

            if ((breakpoint.HitAction & HitAction.PrintFullTrace) != 0)
            {
                try
                {
                    // The stack trace is produced by evaluating an expression in the debuggee, so
                    // it reflects the target's current thread.
                    var stackTraceString =
                        evaluateExpression(new EvaluationExpression($"new System.Diagnostics.StackTrace(true).ToString()", new string[0]));
                    log += stackTraceString;
                }
                catch (Exception e)
                {
                    // A failed stack-trace evaluation is logged and does not stop the break; any
                    // "Breakpoint reached" line already built is still emitted.
                    session.Logger.Error(e);
                }
            }

            // Nothing is sent to the target debug output when no trace flag produced text.
            if (!log.IsEmpty())
            {
                session.OnTargetDebug(0, "", log);
            }

            if ((breakpoint.HitAction & HitAction.PrintExpression) != 0)
            {
                string val;
                try
                {
                    // Every failure is turned into a message string, so the trace value is always
                    // updated and the break decision below is never skipped.
                    val = evaluateExpression(breakpoint.TraceExpression);
                }
                catch (TargetInvokeDisabledException)
                {
                    val = $"{breakpoint}: {"Implicit evaluation is disabled, you could enable it in Debugger options"}";
                }
                catch (CrossThreadDependencyRejectedException)
                {
                    val =  $"{breakpoint}: {"The function evaluation requires all threads to run"}";
                }
                catch (EvaluatorException e)
                {
                    val = e.Message;
                }
                catch (Exception e)
                {
                    session.Logger.Error(e, "Error while evaluating log message");
                    val = e.Message;
                }

                breakEventInfo.UpdateLastTraceValue(val);
            }

            // Whatever the hit actions did, VerifyBreakActionOnHit makes the final
            // continue-or-stop decision.
            return breakpoint.VerifyBreakActionOnHit();
        }

        /// <returns>
        /// <see langword="true"/> if we should continue on this breakpoint because of custom action errors, hit.
        /// </returns>
        private static bool CheckCustomAction<TModule>(
            [NotNull] this Breakpoint breakpoint,
            [NotNull] BreakEventInfo<TModule> breakEventInfo)
        {
            // Without the CustomAction flag, the custom action id is never used.
            if ((breakpoint.HitAction & HitAction.CustomAction) == 0)
                return false;
            // The runner's result is passed on as is: true means continue on this hit.
            if (breakEventInfo.RunCustomBreakpointAction(breakpoint.CustomActionId))
                return true;
            return false;
        }

        /// <returns>
        /// <see langword="true"/> if we should continue on this breakpoint because of condition expression.
        /// </returns>
        private static bool CheckConditionExpression<TModule>(
            [NotNull] this Breakpoint breakpoint,
            [NotNull] BreakEventInfo<TModule> breakEventInfo,
            [NotNull] IDebuggerSessionInternal session,
            [NotNull] Func<EvaluationExpression, string> evaluateExpression)
        {
            if (breakpoint.ConditionExpression != null)
            {
                try
                {
                    var val = evaluateExpression(breakpoint.ConditionExpression);
                    // In change mode the breakpoint stops only when the value differs from the
                    // stored one. For example, if it evaluates to "3" with "3" stored it
                    // continues, and if it evaluates to "4" it stores "4" and stops.
                    if (breakpoint.BreakIfConditionChanges)
                    {
                        if (val == breakpoint.LastConditionValue)
                            return true;
                        else
                            breakpoint.LastConditionValue = val;
                    }
                    else
                    {
                        // The comparison ignores case, so "True" stops and "false" or "42"
                        // continues. A null result does not trigger continue and the breakpoint
                        // stops.
                        if (val != null && val.ToLower() != "true")
                            return true;
                    }
                }
                catch (EvaluatorException ex)
                {
                    // A broken condition is reported, disables the event and marks it Invalid so
                    // it will not be evaluated again, and the current hit continues. Exceptions
                    // other than EvaluatorException are not caught here and reach the caller.
                    session.OnDebuggerOutput(false, ex.Message);
                    breakEventInfo.BreakEvent.Enabled = false;
                    breakEventInfo.SetStatus(BreakEventStatus.Invalid, ex.Message);
                    return true;
                }
            }

            return false;
        }

        /// <returns>
        /// <see langword="true"/> if we should continue on this breakpoint because hit count is not reached.
        /// </returns>
        private static bool CheckHitCount<TModule>(
            [NotNull] this BreakEventInfo<TModule> breakEventInfo
        )
        {
            // The counter advances on every call, before the reached test is read.
            breakEventInfo.IncrementHitCount();
            return !breakEventInfo.HitCountReached;
        }

        #endregion
    }
}
