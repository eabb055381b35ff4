/*
 * Tests two things. ControlKindProvider asks its strategy-based providers, in order, which runs of
 * a registered launch they claim, and gives each run the settings of the provider that claimed it.
 * InProcDataCollectorXmlProcessor adds the profiler's in-process collector to vstest run settings.
 * Settings are assigned only once the launch reaches the run-strategy configuration stage, and
 * ending the launch's lifetime ends the registration. Launch, Run and the two small marker classes
 * are minimal test doubles for the unit test framework interfaces.
 */
using System.Linq;
using System.Xml.Linq;
using JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders;
using JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders.DotNetCoreTests;
using JetBrains.Common.UnitTesting.ControlKindProviders.ControlKindProviders.OutOfProcessStrategy;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.UnitTestFramework.DotNetCore.DotNetVsTest;
using JetBrains.ReSharper.UnitTestFramework.Launch;
using JetBrains.ReSharper.UnitTestFramework.Strategy;
using JetBrains.Util;
using Xunit;

namespace JetBrains.Common.UnitTesting.ControlKindProviders.Tests
{
  public class ControlKindProviderTests
  {
    [Fact]
    public void EachRunGetsTheSettingsOfTheFirstProviderThatClaimsIt()
    {
      var logger = Logger.GetLogger("test");
      var dotNetCore = new DotNetCoreTestControlKindProvider(logger);
      // Providers are asked in this order, and the first to claim a run sets its settings.
      var provider = new ControlKindProvider(new IStrategyBasedControlKindProvider[] {new OutOfProcessControlKindProvider(), dotNetCore}, logger);
      var launch = new Launch();
      // Only this run's runtime implements IRequireInProcDataCollectorForProfiling; the in-process
      // run has neither a strategy nor a runtime.
      var vsTest = launch.Add("vstest", new OutOfProcess(), new InProcDataCollectorRuntime());
      var outOfProcess = launch.Add("out-of-process", new OutOfProcess(), null);
      var inProcess = launch.Add("in-process", null, null);

      provider.RegisterLaunch(launch, ControlKindProviderMode.Coverage);
      // Registration alone assigns nothing; until the stage changes, every run reads Manual.
      Assert.Equal(ControlKindSettings.Manual, provider.GetSettings(vsTest));
      launch.StageStatus.Value = UnitTestLaunchStageStatus.ConfigureRunStrategy;

      // Once the launch reaches ConfigureRunStrategy, both out-of-process runs are claimed and get
      // ApiFirst, while the run without a strategy stays Manual.
      Assert.Equal(ControlKindSettings.ApiFirst, provider.GetSettings(vsTest));
      Assert.Equal(ControlKindSettings.ApiFirst, provider.GetSettings(outOfProcess));
      Assert.Equal(ControlKindSettings.Manual, provider.GetSettings(inProcess));

      // Only the run that the .NET provider claimed gets the collector of the launch's mode.
      Assert.Contains("assemblyQualifiedName=\"JetBrains.Common.UnitTesting.InProcDataCollector.CoverageInProcDataCollector, JetBrains.Common.UnitTesting.InProcDataCollector, Version=",
        dotNetCore.ProcessRunSettings(vsTest, ""));
      // Settings of a run this provider did not claim pass through unchanged.
      Assert.Equal("<RunSettings />", dotNetCore.ProcessRunSettings(outOfProcess, "<RunSettings />"));

      // Ending the launch lifetime drops its claims, and the run falls back to Manual.
      launch.Lifetime.Terminate();
      Assert.Equal(ControlKindSettings.Manual, provider.GetSettings(vsTest));
    }

    [Fact]
    public void TheCollectorIsAddedBesideTheOnesThereAndEachTestIsCollectedSeparately()
    {
      var codebase = FileSystemPath.Parse("/collectors/Collector.dll");
      // Whitespace-only settings produce a fresh document. It holds the collector entry with its
      // codebase and an empty Configuration, plus CollectDataForEachTestSeparately set to true.
      var fresh = XElement.Parse(InProcDataCollectorXmlProcessor.AddDataCollector(" ", "Collector, Collector", codebase));
      var collector = fresh.Element("InProcDataCollectionRunSettings").Element("InProcDataCollectors").Element("InProcDataCollector");
      Assert.Equal("Collector, Collector", (string) collector.Attribute("assemblyQualifiedName"));
      Assert.Equal(codebase.FullPath, (string) collector.Attribute("codebase"));
      Assert.NotNull(collector.Element("Configuration"));
      Assert.Equal("true", (string) fresh.Element("RunConfiguration").Element("CollectDataForEachTestSeparately"));

      var existing = "<RunSettings><RunConfiguration><CollectDataForEachTestSeparately>false</CollectDataForEachTestSeparately></RunConfiguration>" +
                     "<InProcDataCollectionRunSettings><InProcDataCollectors><InProcDataCollector friendlyName=\"Other\" /></InProcDataCollectors></InProcDataCollectionRunSettings></RunSettings>";
      // The new collector, named JetBrainsProfiler, goes after the existing one, and the existing
      // false is overwritten with true rather than duplicated.
      var updated = XElement.Parse(InProcDataCollectorXmlProcessor.AddDataCollector(existing, "Collector, Collector", codebase));
      Assert.Equal(new[] {"Other", "JetBrainsProfiler"},
        updated.Elements("InProcDataCollectionRunSettings").Elements("InProcDataCollectors").Elements("InProcDataCollector").Select(e => (string) e.Attribute("friendlyName")));
      Assert.Equal(new[] {"true"}, updated.Elements("RunConfiguration").Elements("CollectDataForEachTestSeparately").Select(e => e.Value));
    }

    private class Launch : IUnitTestLaunch
    {
      /// <summary>
      /// Holds the runs in the order Add created them.
      /// </summary>
      private readonly System.Collections.Generic.List<IUnitTestRun> myRuns = new System.Collections.Generic.List<IUnitTestRun>();

      /// <summary>
      /// Owned by the test so it can terminate the launch; the interface sees only the definition's
      /// Lifetime.
      /// </summary>
      public LifetimeDefinition Lifetime { get; } = new LifetimeDefinition();
      Lifetimes.Lifetime IUnitTestLaunch.Lifetime => Lifetime.Lifetime;
      /// <summary>
      /// The provider reacts to this property; the test sets it to ConfigureRunStrategy.
      /// </summary>
      public IProperty<UnitTestLaunchStageStatus> StageStatus { get; } = new Property<UnitTestLaunchStageStatus>("StageStatus");
      public System.Collections.Generic.IReadOnlyCollection<IUnitTestRun> Runs => myRuns;
      public ILaunchOutput Output => null;
      public JetBrains.ProjectModel.ISolution Solution => null;

      /// <summary>
      /// Every run shares the launch's lifetime, so terminating the launch ends all its runs too.
      /// </summary>
      public IUnitTestRun Add(string id, IUnitTestRunStrategy strategy, IRuntimeEnvironment runtime)
      {
        var run = new Run {Id = id, Launch = this, Lifetime = Lifetime.Lifetime, RunStrategy = strategy, RuntimeEnvironment = runtime};
        myRuns.Add(run);
        return run;
      }
    }

    private class Run : IUnitTestRun
    {
      public string Id { get; set; }
      public Lifetimes.Lifetime Lifetime { get; set; }
      public IUnitTestLaunch Launch { get; set; }
      public IUnitTestRunStrategy RunStrategy { get; set; }
      public IRuntimeEnvironment RuntimeEnvironment { get; set; }
    }

    /// <summary>
    /// Empty: only its interface marks a run as out-of-process.
    /// </summary>
    private class OutOfProcess : IOutOfProcessUnitTestRunStrategy
    {
    }

    /// <summary>
    /// Its only role is the IRequireInProcDataCollectorForProfiling marker; it reports no target
    /// framework.
    /// </summary>
    private class InProcDataCollectorRuntime : IRuntimeEnvironment, IRequireInProcDataCollectorForProfiling
    {
      public JetBrains.Util.Dotnet.TargetFrameworkIds.TargetFrameworkId TargetFrameworkId => null;
    }
  }
}
