/*
 * Tests MsFakesDataCollectorWrapper, which loads the data collector named in its configuration and
 * rewrites the environment variables that collector asks for. FakesCollector reports a full set of
 * COR_ profiler variables plus its own setting.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.VisualStudio.TestPlatform.ObjectModel.DataCollection;
using Xunit;

namespace JetBrains.Common.UnitTesting.DataCollector.Tests
{
  public class MsFakesDataCollectorWrapperTests
  {
    [Fact]
    public void TheWrappedCollectorsProfilerIsChainedAndItsOtherCorVariablesDropped()
    {
      var configuration = new XmlDocument();
      configuration.LoadXml("<Configuration><WrappedDataCollectorTypeName>" + typeof(FakesCollector).AssemblyQualifiedName +
                            "</WrappedDataCollectorTypeName></Configuration>");
      var wrapper = new MsFakesDataCollectorWrapper();
      var unwrapped = new MsFakesDataCollectorWrapper();
      // COR_PROFILER is read during Initialize, so each wrapper is initialized under its own
      // value. The process value is restored afterwards for other tests.
      var previous = Environment.GetEnvironmentVariable("COR_PROFILER");
      try
      {
        Environment.SetEnvironmentVariable("COR_PROFILER", null);
        unwrapped.Initialize(configuration.DocumentElement, null, null, null, null);
        Environment.SetEnvironmentVariable("COR_PROFILER", "{fakes}");
        wrapper.Initialize(configuration.DocumentElement, null, null, null, null);
      }
      finally
      {
        Environment.SetEnvironmentVariable("COR_PROFILER", previous);
      }

      // The profiler id is moved to JETBRAINS_PROFILER_CORE_CHAIN, the other COR_ variables are
      // dropped, and FAKES_SETTINGS passes through.
      Assert.Equal(new[] {Pair("JETBRAINS_PROFILER_CORE_CHAIN", "{fakes}"), Pair("FAKES_SETTINGS", "on")}, wrapper.GetTestExecutionEnvironmentVariables());
      // With no COR_PROFILER set, the wrapper returns no variables at all.
      Assert.Empty(unwrapped.GetTestExecutionEnvironmentVariables());
    }

    private static KeyValuePair<string, string> Pair(string key, string value) => new KeyValuePair<string, string>(key, value);

    /// <summary>
    /// Named in the configuration by its assembly-qualified name.
    /// </summary>
    public class FakesCollector : Microsoft.VisualStudio.TestPlatform.ObjectModel.DataCollection.DataCollector, ITestExecutionEnvironmentSpecifier
    {
      public override void Initialize(XmlElement configurationElement, DataCollectionEvents events, DataCollectionSink dataSink,
        DataCollectionLogger logger, DataCollectionEnvironmentContext environmentContext)
      {
      }

      public IEnumerable<KeyValuePair<string, string>> GetTestExecutionEnvironmentVariables() => new[]
      {
        Pair("COR_ENABLE_PROFILING", "1"), Pair("COR_PROFILER", "{fakes}"), Pair("COR_PROFILER_PATH", "fakes.dll"), Pair("FAKES_SETTINGS", "on")
      };
    }
  }
}
