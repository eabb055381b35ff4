/*
 * Predicates that classify a stack frame by its origin property; each compares against a single
 * origin value.
 */
using System;
using JetBrains.Annotations;
using Mono.Debugging.Client.CallStacks;

namespace Mono.Debugging.Utils
{
  public static class StackFrameUtil
  {
    [Obsolete("Use IsUserCode method")]
    public static bool IsInternal([NotNull] this IStackFrame frame)
    {
      // Returns the same value as IsUserCode.
      return IsUserCode(frame);
    }

    public static bool IsUserCode([NotNull] this IStackFrame frame)
    {
      return frame.Properties.FrameOrigin == StackFrameOrigin.UserCode;
    }

    public static bool IsNonUserCode([NotNull] this IStackFrame frame)
    {
      return !IsUserCode(frame);
    }

    public static bool IsExternal([NotNull] this IStackFrame frame)
    {
      return frame.Properties.FrameOrigin == StackFrameOrigin.External;
    }

    public static bool IsDecompiled([NotNull] this IStackFrame frame)
    {
      return frame.Properties.FrameOrigin == StackFrameOrigin.Decompiled;
    }
  }
}
