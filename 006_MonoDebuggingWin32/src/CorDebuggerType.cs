using Mono.Debugging.Autofac;

namespace Mono.Debugging.Win32
{
  /// <summary>
  /// Selects the session components of the ICorDebug back end; each runtime kind derives from it.
  /// </summary>
  public class CorDebuggerType : DebuggerType
  {
    protected CorDebuggerType()
    {
    }
  }
}
