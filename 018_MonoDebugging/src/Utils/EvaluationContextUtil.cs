/*
 * Tells whether an evaluation context's session is still at a given debuggee timestamp, so callers
 * can detect that a value was produced for an earlier debuggee state.
 */
using JetBrains.Annotations;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Utils
{
    public static class EvaluationContextUtil
    {
        public static bool CheckDebuggeeTimestamp([NotNull] this EvaluationContext context, int debuggeeTimestamp)
        {
            // True only on an exact match; any other timestamp, older or newer, gives false.
            return context.Session.DebuggeeTimestamp == debuggeeTimestamp;
        }
    }
}
