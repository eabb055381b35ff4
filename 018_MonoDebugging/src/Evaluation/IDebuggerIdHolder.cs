namespace Mono.Debugging.Evaluation
{
  /// <summary>
  /// A wrapper of a debuggee object that knows the object's id in the debugger (stable while the object lives).
  /// </summary>
  public interface IDebuggerIdHolder
  {
    long Id { get; }
  }
}
