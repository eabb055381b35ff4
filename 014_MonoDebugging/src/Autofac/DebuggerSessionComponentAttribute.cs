/*
 * Class marker naming the DebuggerType that a session component serves; it is not inherited by
 * subclasses.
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
      debuggerType = debuggerType ?? typeof(DebuggerType);
      // An omitted type means the DebuggerType base itself. A type that does not derive from
      // DebuggerType is rejected.
      if (!typeof(DebuggerType).IsAssignableFrom(debuggerType))
        throw new ArgumentOutOfRangeException(nameof(debuggerType));

      DebuggerType = debuggerType;
    }
  }
}
