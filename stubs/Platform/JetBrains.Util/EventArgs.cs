// Stand-in for the maker's utility library (JetBrains.Util.EventArgs<T>): event arguments carrying one value.
using System;

namespace JetBrains.Util
{
  public class EventArgs<T> : EventArgs
  {
    public EventArgs(T value)
    {
      Value = value;
    }

    public T Value { get; }
  }
}
