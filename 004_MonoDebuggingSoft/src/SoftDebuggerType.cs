/*
 * Shared descriptor named "SoftDebugger" that the session components here name in their
 * DebuggerSessionComponent attributes.
 */
using Mono.Debugging.Autofac;

namespace Mono.Debugging.Soft
{
  public class SoftDebuggerType : DebuggerType
  {
    public static readonly SoftDebuggerType Instance = new SoftDebuggerType();

    protected SoftDebuggerType()
      : base("SoftDebugger")
    {
    }
  }
}
