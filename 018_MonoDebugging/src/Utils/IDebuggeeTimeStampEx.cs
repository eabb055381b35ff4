/*
 * Builds timestamped values whose timestamp is read from a debuggee timestamp source.
 */
using JetBrains.Annotations;
using Mono.Debugging.Evaluation;

namespace Mono.Debugging.Utils
{
    public static class IDebuggeeTimeStampEx
    {
        public static TimestampedValue<TValue> CreateTimestampedValue<TValue>(
            this IDebuggeeTimeStamp timeStamp,
            System.Func<TValue> valueFactory)
        {
            // The lambda captures timeStamp itself, so every call reads the current
            // DebuggeeTimestamp rather than a value saved when the object was created.
            return new TimestampedValue<TValue>(() => timeStamp.DebuggeeTimestamp, valueFactory);
        }
    }
}
