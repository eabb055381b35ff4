/*
 * RunSession points the profiler API's log at a temp file through MeasureProfiler.LogVariable. It
 * runs session start, two passing test cases and session end, then returns the logged calls, one
 * per line, for comparison.
 */
using System;
using System.IO;
using JetBrains.Common.UnitTesting.InProcDataCollector;
using JetBrains.Profiler.Api;
using Microsoft.VisualStudio.TestPlatform.ObjectModel;
using Microsoft.VisualStudio.TestPlatform.ObjectModel.DataCollection;
using Microsoft.VisualStudio.TestPlatform.ObjectModel.DataCollector.InProcDataCollector;
using Xunit;

namespace JetBrains.Common.UnitTesting.InProcDataCollector.Tests
{
  /// <summary>
  /// Drives the collectors as vstest's testhost does and reads the calls that reached the profiler API.
  /// </summary>
  public class InProcDataCollectorTests
  {
    private static readonly TestCase ourFirst = new TestCase("Tests.First", new Uri("executor://test"), "Tests.dll");
    private static readonly TestCase ourSecond = new TestCase("Tests.Second", new Uri("executor://test"), "Tests.dll");

    [Fact]
    public void CoverageGoesToOneGroupPerTestCaseId()
    {
      // Coverage switches to each test's own group, named by its Id, returns to Auxiliary between
      // and after tests, and saves once at the end.
      Assert.Equal(new[]
      {
        "StartCollectingData Auxiliary", "StartCollectingData " + ourFirst.Id, "StartCollectingData Auxiliary",
        "StartCollectingData " + ourSecond.Id, "StartCollectingData Auxiliary", "SaveData"
      }, RunSession(new CoverageInProcDataCollector()));
    }

    [Fact]
    public void PerformanceIsCollectedWhileEachTestRuns()
    {
      // Performance data is collected only between each test's start and end.
      Assert.Equal(new[] {"StartCollectingData", "StopCollectingData", "StartCollectingData", "StopCollectingData", "SaveData"},
        RunSession(new PerformanceInProcDataCollector()));
    }

    private static string[] RunSession(ProfilerApiInProcDataCollectorBase collector)
    {
      var log = Path.GetTempFileName();
      // Set before Initialize; the variable is cleared and the file deleted afterwards even when a
      // call throws.
      Environment.SetEnvironmentVariable(MeasureProfiler.LogVariable, log);
      try
      {
        collector.Initialize(null);
        collector.TestSessionStart(new TestSessionStartArgs());
        foreach (var testCase in new[] {ourFirst, ourSecond})
        {
          collector.TestCaseStart(new TestCaseStartArgs(testCase));
          collector.TestCaseEnd(new TestCaseEndArgs(new DataCollectionContext(testCase), TestOutcome.Passed));
        }
        collector.TestSessionEnd(new TestSessionEndArgs());
        return File.ReadAllLines(log);
      }
      finally
      {
        Environment.SetEnvironmentVariable(MeasureProfiler.LogVariable, null);
        File.Delete(log);
      }
    }
  }
}
