using System;

namespace JetBrains.ProfilingInstance
{
  /// <summary>
  /// A results handler made of delegates; a result without a delegate is dropped.
  /// </summary>
  public class DelegateResultHandler : IProfilerResultsHandler
  {
    private readonly Action<ExitCodeGetter> myProfilingFinished;

    public DelegateResultHandler(Action<ExitCodeGetter> profilingFinished = null)
    {
      myProfilingFinished = profilingFinished;
    }

    public void OnProfilingFinished(ExitCodeGetter exitCodeGetter) => myProfilingFinished?.Invoke(exitCodeGetter);
  }
}
