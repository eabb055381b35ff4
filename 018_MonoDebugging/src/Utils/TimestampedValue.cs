/*
 * Caches a factory value and rebuilds it when a supplied comparer says the current target
 * timestamp no longer matches the one recorded at the last build; Reset forces a rebuild on the
 * next read.
 */
using System;

namespace Mono.Debugging.Utils
{
    public class TimestampedValue<TValue, TTimestamp>
    {
        private readonly Func<TTimestamp> targetTimestampProvider;
        private readonly Func<TTimestamp, TTimestamp, bool> timestampComparer;
        private readonly Func<TValue> valueFactory;
        
        public TimestampedValue(
            Func<TTimestamp> targetTimestampProvider, 
            Func<TTimestamp, TTimestamp, bool> timestampComparer,
            Func<TValue> valueFactory
        )
        {
            this.targetTimestampProvider = targetTimestampProvider;
            this.timestampComparer = timestampComparer;
            this.valueFactory = valueFactory;
        }

        TTimestamp timestamp;
        TValue value;
        bool initialized;

        public TValue Value
        {
            get
            {
                // The comparer gets the current timestamp first and the stored one second; a false
                // result, or no prior build, runs the factory.
                if (initialized && timestampComparer(targetTimestampProvider(), timestamp))
                    return value;
                value = valueFactory();
                // Read after the factory runs, so a change during the build counts as already
                // seen.
                timestamp = targetTimestampProvider();
                initialized = true;
                return value;
            }
        }

        public void Reset()
        {
            initialized = false;
        }
    }
    
    public class TimestampedValue<TValue> : TimestampedValue<TValue, int>
    {
        /// <summary>
        /// Integer timestamps compared by equality: stored 3 with current 4 rebuilds, current 3
        /// reuses the value.
        /// </summary>
        public TimestampedValue(Func<int> targetTimestampProvider, Func<TValue> valueFactory) : base(targetTimestampProvider, (i1, i2) => i1 == i2, valueFactory)
        {
        }
    }
}
