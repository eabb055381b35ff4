/*
 * Singleton marker for the soft debugger; the protected constructor leaves new instances to
 * subclasses.
 */
using Mono.Debugging.Autofac;

namespace Mono.Debugging.Soft
{
  public class SoftDebuggerType : DebuggerType
  {
    public static readonly SoftDebuggerType Instance = new SoftDebuggerType();

    protected SoftDebuggerType()
    {
    }
  }
}
