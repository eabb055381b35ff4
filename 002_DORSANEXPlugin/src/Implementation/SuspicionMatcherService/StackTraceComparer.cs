/*
 * Compares stack traces frame by frame. Two traces are equal when both are null, or when they have
 * the same length and each pair of frames matches by method name-part id and module file name. A
 * null frame matches only a null frame.
 */
using System.Collections.Generic;
using System.Linq;
using DORSANEX.Plugin.Model;
using JetBrains.Annotations;

namespace DORSANEX.Plugin.Implementation.SuspicionMatcherService
{
  internal struct StackTraceComparer : IEqualityComparer<StackTrace>
  {
    public bool Equals(StackTrace l, StackTrace r)
    {
      return (l == null && r == null) || (l != null && r != null && IsStackTraceEquals(l.StackFrames, r.StackFrames));
    }

    static bool IsStackTraceEquals(StackFrame[] l, StackFrame[] r)
    {
      return l.Length == r.Length && !l.Where((t, i) => !IsStackFramesEquals(t, r[i])).Any();
    }

    static bool IsStackFramesEquals([CanBeNull] StackFrame l, [CanBeNull] StackFrame r)
    {
      if (l == null && r == null)
        return true;
      
      if (l == null || r == null)
        return false;
      
      if (l.Method.NameParts.Id != r.Method.NameParts.Id)
        return false;

      if (l.Method.Module.Path.Name != r.Method.Module.Path.Name)
        return false;
      
      return true;
    }

    public int GetHashCode(StackTrace stacktrace)
    {
      unchecked
      {
        // The hash is seeded with the frame count, and each frame is folded in as (current * 397)
        // ^ frameHash. Unchecked arithmetic lets overflow wrap. For two frames the result is ((2 *
        // 397) ^ h1) * 397 ^ h2.
        return stacktrace != null ? 
          stacktrace.StackFrames.Aggregate(stacktrace.StackFrames.Length, (current, t) => (current * 397) ^ GetStackframeHash(t)) : 
          0;
      }
    }

    static int GetStackframeHash([CanBeNull] StackFrame frame)
    {
      if (frame != null)
      {
        // Combines the module file name hash times 397 with the hash of the method name.
        return (frame.Method.Module.Path.Name.GetHashCode()*397) ^ frame.Method.NameParts.Name.GetHashCode();
      }

      return 0;
    }
  }
}
