using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;

namespace Mono.Debugging.Win32
{
  /// <summary>
  /// A value read on first use, such as the result of a property getter that runs in the debuggee.
  /// </summary>
  public class CorValue : ICorValue
  {
    public delegate ICorDebugValue ValueLoader();

    private readonly ValueLoader myLoader;
    private ICorDebugValue myValue;
    private bool myLoaded;

    private CorValue(ValueLoader loader)
    {
      myLoader = loader;
    }

    public ICorDebugValue Value
    {
      get
      {
        if (!myLoaded)
        {
          myValue = myLoader();
          myLoaded = true;
        }
        return myValue;
      }
    }

    [NotNull]
    public static CorValue Create([NotNull] ValueLoader loader) => new CorValue(loader);
  }
}
