/*
 * Wraps a value of type T as a break event whose equality and hash code come from T's default
 * equality comparer. Two wrappers of equal values compare equal, and a wrapper never equals one
 * with a different T.
 */
using System;
using System.Collections.Generic;

namespace Mono.Debugging.Client.Breakpoints
{
    public class DebuggerBreakEvent<T> : IDebuggerBreakEvent, IEquatable<IDebuggerBreakEvent>
    {
        private readonly T myDebuggerBreakEvent;

        public DebuggerBreakEvent(T debuggerBreakEvent)
        {
            myDebuggerBreakEvent = debuggerBreakEvent;
        }

        public override bool Equals(object obj)
        {
            if (obj is DebuggerBreakEvent<T> other)
                return DebuggerBreakEventEquals(other.myDebuggerBreakEvent);

            return false;
        }

        public bool Equals(IDebuggerBreakEvent other)
        {
            // Routes through the object overload, so any IDebuggerBreakEvent that is not this
            // exact wrapper type is unequal.
            return Equals((object) other);
        }

        public override int GetHashCode()
        {
            return EqualityComparer<T>.Default.GetHashCode(myDebuggerBreakEvent);
        }

        private bool DebuggerBreakEventEquals(T other)
        {
            return EqualityComparer<T>.Default.Equals(myDebuggerBreakEvent, other);
        }
    }
}
