namespace Mono.Debugging.Autofac
{
  /// <summary>
  /// Base marker type for debugger kinds; AnyDebugger stands for all of them.
  /// </summary>
  public class DebuggerType
  {    
    public static readonly DebuggerType AnyDebugger  = new DebuggerType();
    
    protected DebuggerType()
    {
    }
  }
}
