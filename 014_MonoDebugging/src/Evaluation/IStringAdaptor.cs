/*
 * Read access to a debuggee string: the whole value, its length, and substrings by index and
 * length.
 */
using JetBrains.Util;

namespace Mono.Debugging.Evaluation
{
    public interface IStringAdaptor
    {
        string Value {get;}
        int Length {get;}
        string Substring(int index, int length);
    }
}
