/*
 * Names a kind of debugger. Subclasses define specific kinds, and AnyDebugger is the base-type
 * instance.
 */
namespace Mono.Debugging.Autofac
{
  public class DebuggerType
  {
    public static readonly DebuggerType AnyDebugger = new DebuggerType("Any debugger");

    public string Name { get; }

    protected DebuggerType(string name)
    {
      Name = name;
    }
  }
}
