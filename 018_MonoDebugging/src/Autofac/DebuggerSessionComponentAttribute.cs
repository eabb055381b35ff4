/*
 * Marks a class as a per-session component for a debugger kind, given as a type that must be
 * DebuggerType or derive from it; subclasses don't inherit the mark.
 */
using System;
using JetBrains.Annotations;

namespace Mono.Debugging.Autofac
{
  [AttributeUsage(AttributeTargets.Class, Inherited = false)]
  [MeansImplicitUse]
  public class DebuggerSessionComponentAttribute : Attribute
  {
    [NotNull]  
    public Type DebuggerType { get; }

    public DebuggerSessionComponentAttribute(Type debuggerType = null)
    {
      // With no argument, the base DebuggerType type itself is used.
      debuggerType = debuggerType ?? typeof(DebuggerType);
      if (!typeof(DebuggerType).IsAssignableFrom(debuggerType))
        throw new ArgumentOutOfRangeException(nameof(debuggerType));

      DebuggerType = debuggerType;
    }
  }
}
