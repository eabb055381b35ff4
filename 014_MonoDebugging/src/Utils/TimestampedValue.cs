/*
 * Caches a value built by a factory and rebuilds it whenever the current timestamp no longer
 * matches the one stored with it.
 */
using System;

namespace Mono.Debugging.Utils
{
  public class TimestampedValue<TValue, TTimestamp>
  {
    private readonly Func<TTimestamp> targetTimestampProvider;
    private readonly Func<TTimestamp, TTimestamp, bool> timestampComparer;
    private readonly Func<TValue> valueFactory;

    private TTimestamp timestamp;
    private TValue value;
    private bool initialized;

    public TimestampedValue(Func<TTimestamp> targetTimestampProvider, Func<TTimestamp, TTimestamp, bool> timestampComparer, Func<TValue> valueFactory)
    {
      this.targetTimestampProvider = targetTimestampProvider;
      this.timestampComparer = timestampComparer;
      this.valueFactory = valueFactory;
    }

    public TValue Value
    {
      get
      {
        // The comparer receives the current timestamp first and the stored one second, and the
        // stored timestamp is read after the factory runs. With the int form: stored 5, provider
        // now 6, 6 == 5 fails, so the value is rebuilt.
        if (initialized && timestampComparer(targetTimestampProvider(), timestamp))
          return value;

        value = valueFactory();
        timestamp = targetTimestampProvider();
        initialized = true;
        return value;
      }
    }
  }

  public class TimestampedValue<TValue> : TimestampedValue<TValue, int>
  {
    public TimestampedValue(Func<int> targetTimestampProvider, Func<TValue> valueFactory)
      : base(targetTimestampProvider, (i1, i2) => i1 == i2, valueFactory) {}
  }
}
