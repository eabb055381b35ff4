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

    /// <summary>For kinds that carry a name (the older back ends pass one).</summary>
    protected DebuggerType(string name)
    {
      Name = name;
    }

    public string Name { get; }
  }
}
