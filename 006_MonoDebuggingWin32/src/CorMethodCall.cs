using JetBrains.Annotations;
using JetBrains.Debugger.CorApi.ComInterop;

namespace Mono.Debugging.Win32
{
  public static class CorMethodCall
  {
    /// <summary>
    /// What a function evaluation runs: a function, or the creation of an instance of a class without a constructor call.
    /// </summary>
    public sealed class FunctionOrClass
    {
      private FunctionOrClass(ICorDebugFunction function, ICorDebugClass @class)
      {
        Function = function;
        Class = @class;
      }

      [CanBeNull] public ICorDebugFunction Function { get; }
      [CanBeNull] public ICorDebugClass Class { get; }

      [NotNull] public static FunctionOrClass FromFunction([NotNull] ICorDebugFunction function) => new FunctionOrClass(function, null);

      [NotNull] public static FunctionOrClass FromClassWithDefaultCtor([NotNull] ICorDebugClass @class) => new FunctionOrClass(null, @class);
    }
  }
}
