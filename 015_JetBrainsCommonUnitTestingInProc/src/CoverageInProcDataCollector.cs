using JetBrains.Profiler.Api;
using Microsoft.VisualStudio.TestPlatform.ObjectModel.DataCollector.InProcDataCollector;

namespace JetBrains.Common.UnitTesting.InProcDataCollector
{
  /// <summary>
  /// Collects coverage into one group per test, named by the test case id, and between tests into the
  /// auxiliary group; saves once at the end of the session.
  /// </summary>
  public class CoverageInProcDataCollector : ProfilerApiInProcDataCollectorBase
  {
    private const string AuxiliaryGroupName = "Auxiliary";

    protected override void OnTestSessionStart(TestSessionStartArgs testSessionStartArgs)
    {
      MeasureProfiler.StartCollectingData(AuxiliaryGroupName);
    }

    protected override void OnTestCaseStart(TestCaseStartArgs testCaseStartArgs)
    {
      MeasureProfiler.StartCollectingData(testCaseStartArgs.TestCase.Id.ToString());
    }

    protected override void OnTestCaseEnd(TestCaseEndArgs testCaseEndArgs)
    {
      MeasureProfiler.StartCollectingData(AuxiliaryGroupName);
    }

    protected override void OnTestSessionEnd(TestSessionEndArgs testSessionEndArgs)
    {
      MeasureProfiler.SaveData();
    }
  }
}
