/*
 * Lets .NET Core test runs be profiled through an in-process data collector. The constructor reads
 * the collector assembly's metadata from the folder of this assembly to get the coverage and
 * performance collector type names. TryRegisterRun accepts a run only if its runtime needs such a
 * collector and a name for the requested mode was found, and it remembers the mode by run id.
 * ProcessRunSettings then injects the matching collector into that run's run settings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using JetBrains.Collections.Viewable;
using JetBrains.Diagnostics;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.UnitTestFramework.DotNetCore.DotNetVsTest;
using JetBrains.ReSharper.UnitTestFramework.Launch;
using JetBrains.Util;

namespace JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders.DotNetCoreTests
{
  [SolutionComponent]
  public class DotNetCoreTestControlKindProvider : IStrategyBasedControlKindProvider, IRunSettingsPostProcessor
  {
    private readonly FileSystemPath myCodebase;
    private readonly string myCoverageDataCollectorAqn;
    private readonly string myPerformanceDataCollectorAqn;

    public DotNetCoreTestControlKindProvider(ILogger logger)
    {
      // The collector assembly is expected in the same directory as the assembly containing this
      // type.
      var directory = GetType().Assembly.GetPath().Directory;
      myCodebase = directory.Combine("JetBrains.Common.UnitTesting.InProcDataCollector.dll");
      try
      {
        using (var metadataLoader = new MetadataLoader())
        {
          // Only metadata is loaded, so the collector types are inspected without running their
          // code.
          var inProcDataCollectorAssembly = metadataLoader.LoadFrom(myCodebase, info => false, true);

          var inProcCoverageDataCollectorType = inProcDataCollectorAssembly.GetTypeFromQualifiedName(
            "JetBrains.Common.UnitTesting.InProcDataCollector.CoverageInProcDataCollector",
            false);

          var inProcPerformanceDataCollectorType = inProcDataCollectorAssembly.GetTypeFromQualifiedName(
            "JetBrains.Common.UnitTesting.InProcDataCollector.PerformanceInProcDataCollector",
            false);

          myCoverageDataCollectorAqn = inProcCoverageDataCollectorType.AssemblyQualifiedName;
          myPerformanceDataCollectorAqn = inProcPerformanceDataCollectorType.AssemblyQualifiedName;
        }
      }
      catch (Exception e)
      {
        // On any failure the names that were not yet assigned stay null, so TryRegisterRun
        // declines those modes and a lower-priority provider can take the run.
        logger.LogException(LoggingLevel.INFO, e);
      }
    }

    public string ProcessRunSettings(IUnitTestRun run, string runSettings)
    {
      // Runs that TryRegisterRun never recorded pass through with their settings unchanged.
      if (!myRegisteredRuns.TryGetValue(run.Id, out var mode))
      {
        return runSettings;
      }

      string metadata;
      switch (mode)
      {
        case ControlKindProviderMode.Coverage:
          metadata = myCoverageDataCollectorAqn;
          break;
        case ControlKindProviderMode.Performance:
          metadata = myPerformanceDataCollectorAqn;
          break;
        default:
          // Only Coverage and Performance are ever stored, because TryRegisterRun returns null for
          // other modes before adding anything.
          throw new ArgumentOutOfRangeException();
      }

      return InProcDataCollectorXmlProcessor.AddDataCollector(runSettings, metadata, myCodebase);
    }

    /// <summary>
    /// This is above the out-of-process provider's 0, so ControlKindProvider asks this provider
    /// first.
    /// </summary>
    public int Priority => 900;

    public Lazy<ControlKindSettings> TryRegisterRun(IUnitTestRun run, ControlKindProviderMode mode)
    {
      // Runs whose runtime environment does not ask for an in-process collector are left to other
      // providers.
      if (!(run.RuntimeEnvironment is IRequireInProcDataCollectorForProfiling))
      {
        return null;
      }

      switch (mode)
      {
        case ControlKindProviderMode.Coverage:
          if (string.IsNullOrEmpty(myCoverageDataCollectorAqn)) return null;
          break;
        case ControlKindProviderMode.Performance:
          if (string.IsNullOrEmpty(myPerformanceDataCollectorAqn)) return null;
          break;
        default:
          return null;
      }

      // The recorded mode is what ProcessRunSettings later switches on to pick the collector name.
      myRegisteredRuns.Add(run.Lifetime, run.Id, mode);
      return Lazy.Of(ControlKindSettings.ApiFirst);
    }

    private readonly IDictionary<string, ControlKindProviderMode> myRegisteredRuns = new ConcurrentDictionary<string, ControlKindProviderMode>();
  }
}
