using JetBrains.Profiler.Api;
using Microsoft.VisualStudio.TestPlatform.ObjectModel.DataCollector.InProcDataCollector;

namespace JetBrains.Common.UnitTesting.InProcDataCollector
{
  /// <summary>
  /// Collects performance data only while a test runs; saves once at the end of the session.
  /// </summary>
  public class PerformanceInProcDataCollector : ProfilerApiInProcDataCollectorBase
  {
    protected override void OnTestCaseStart(TestCaseStartArgs testCaseStartArgs)
    {
      MeasureProfiler.StartCollectingData();
    }

    protected override void OnTestCaseEnd(TestCaseEndArgs testCaseEndArgs)
    {
      MeasureProfiler.StopCollectingData();
    }

    protected override void OnTestSessionEnd(TestSessionEndArgs testSessionEndArgs)
    {
      MeasureProfiler.SaveData();
    }
  }
}
