/*
 * Tests interactive-core components against a SettingsStore held by the test instance, which xUnit
 * creates anew for each test. Activity tracking must post hits to the endpoint set in an
 * environment variable only after SendActivityLogs is on. Quantizers must bucket values and
 * presenters must print them. Coverage and attribute filter texts must parse into filters, with
 * system assemblies excluded. Snapshot presentation state and the workspace host parameters must
 * follow settings written through Settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using JetBrains.Application.Settings;
using JetBrains.Common.ActivityTracking;
using JetBrains.dotCover.ClientCore.Workspaces.Model.External;
using JetBrains.dotCover.Core.Filtering.Model;
using JetBrains.dotCover.Interactive.Core.ActivityTracking.Model.Impl;
using JetBrains.dotCover.Interactive.Core.ActivityTracking.Model.Interface;
using JetBrains.dotCover.Interactive.Core.ActivityTracking.Model.Interface.ParameterValuesPresenters;
using JetBrains.dotCover.Interactive.Core.ActivityTracking.Model.Interface.ParameterValuesQuantizers;
using JetBrains.dotCover.Interactive.Core.FilterManagement.Model;
using JetBrains.dotCover.Interactive.Core.Filtering.Model;
using JetBrains.dotCover.Interactive.Core.Filtering.Model.Interface;
using JetBrains.dotCover.Interactive.Core.PresentationState.Model;
using JetBrains.dotCover.Interactive.Core.PresentationState.Model.Interface;
using JetBrains.dotCover.Interactive.Core.Settings;
using JetBrains.dotCover.Interactive.Core.Settings.Model.Interface;
using JetBrains.dotCover.Interactive.Core.Workspaces.Model.External;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.Grouping;
using JetBrains.Lifetimes;
using JetBrains.UsageStatistics;
using JetBrains.Util;
using Xunit;

namespace JetBrains.dotCover.Interactive.Core.Tests
{
  public class InteractiveCoreTests
  {
    private readonly SettingsStore mySettings = new SettingsStore();

    /// <summary>
    /// Writes through this binding are what the components built on mySettings see.
    /// </summary>
    private IContextBoundSettingsStore Settings => mySettings.BindToContextTransient(ContextRange.ApplicationWide);

    [Fact]
    public void UsageHitsAreSentToTheConfiguredEndpointOnlyWhileTrackingIsOn()
    {
      // Port 0 lets the OS choose a free port; the probe is stopped again to release it for the
      // HttpListener.
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      var port = ((IPEndPoint) probe.LocalEndpoint).Port;
      probe.Stop();
      var hits = new List<string>();
      using (var listener = new HttpListener())
      using (var lifetime = new LifetimeDefinition())
      {
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // Records each request body under a lock on hits; GetContext throws once the listener is
        // closed, which ends the thread.
        new Thread(() =>
        {
          while (listener.IsListening)
          {
            try
            {
              var context = listener.GetContext();
              using (var reader = new System.IO.StreamReader(context.Request.InputStream))
                lock (hits) hits.Add(reader.ReadToEnd());
              context.Response.Close();
            }
            catch (Exception)
            {
              return;
            }
          }
        }) {IsBackground = true}.Start();
        // The endpoint variable is set only while the manager is constructed, and finally clears
        // it even if construction throws, so no other code sees it afterwards.
        Environment.SetEnvironmentVariable(ActivityTrackingMonitorFactory.EndpointVariable, $"http://127.0.0.1:{port}/collect");
        IActivityTracker tracker;
        try
        {
          tracker = new ActivityTrackingManager(lifetime.Lifetime, new ActivityTrackingMonitorFactory(), new GlobalSettingsProvider(mySettings));
        }
        finally
        {
          Environment.SetEnvironmentVariable(ActivityTrackingMonitorFactory.EndpointVariable, null);
        }

        // Tracked before SendActivityLogs is on, so it must not reach the endpoint.
        tracker.TrackAction("WhileOff", null);
        Settings.SetValue((FeedbackSettings s) => s.SendActivityLogs, true);
        tracker.TrackCountableParameterValue("Duration", 1234, SharedParameterValuesQuantizers.ExponentialWithInitialStepHundred,
          SharedParameterValuesPresenters.MillisecondsToSeconds);
        // Two hits are expected: an Environment event and the Duration value.
        Assert.True(SpinWait.SpinUntil(() => { lock (hits) return hits.Count == 2; }, 10000));
        lock (hits)
        {
          Assert.Contains("t=event&ec=Environment", hits[0]);
          // 1234 ms falls in the 1000-2000 bucket and prints as "1..2 sec", with the space
          // URL-encoded as %20.
          Assert.Contains("ea=Duration&el=1..2%20sec", hits[1]);
          Assert.DoesNotContain(hits, hit => hit.Contains("WhileOff"));
        }
      }
    }

    [Fact]
    public void QuantizersBucketValuesAndPresentersWriteIntervals()
    {
      // With 100, values below 100 fall in 0-100; above that, the bucket width is the largest
      // power of ten not above the value: 999 gives 900-1000, 1000 gives 1000-2000 and 9999 gives
      // 9000-10000.
      var exponential = new QuasiExponentialParameterValuesQuantizer(100);
      var buckets = new ulong[] {0, 99, 100, 999, 1000, 9999, 10000}.Select(v => exponential.GetInterval(v)).Select(i => $"{i.Min}-{i.Max}");
      Assert.Equal(new[] {"0-100", "0-100", "100-200", "900-1000", "1000-2000", "9000-10000", "10000-20000"}, buckets);

      // Steps of 10 up to 50: 37 gives 30..40, and 50 or anything above it, up to ulong.MaxValue,
      // prints as "> 50".
      var linear = new LinearParameterValuesQuantizer(10, 50);
      var presenter = SharedParameterValuesPresenters.ValuesWithoutUnits;
      Assert.Equal("30..40", presenter.GetIntervalPresentation(linear.GetInterval(37)));
      Assert.Equal("40..50", presenter.GetIntervalPresentation(linear.GetInterval(49)));
      Assert.Equal("> 50", presenter.GetIntervalPresentation(linear.GetInterval(50)));
      Assert.Equal("> 50", presenter.GetIntervalPresentation(linear.GetInterval(ulong.MaxValue)));
      // 150 ms is in 100-200 ms, which prints as 0.1..0.2 sec.
      Assert.Equal("0.1..0.2 sec", SharedParameterValuesPresenters.MillisecondsToSeconds.GetIntervalPresentation(exponential.GetInterval(150)));
    }

    /// <summary>
    /// Each call builds a provider over the shared settings, a filter manager on the given
    /// lifetime, and the system module filters.
    /// </summary>
    private CoverApplicationFiltersProvider CreateFiltersProvider(Lifetime lifetime) =>
      new CoverApplicationFiltersProvider(mySettings, new FilterSettingsManager(lifetime, mySettings), new SystemModuleFiltersProvider());

    [Fact]
    public void ApplicationFiltersIncludeAllUnlessAnIncludeFilterIsOnAndExcludeSystemAssemblies()
    {
      using (var lifetime = new LifetimeDefinition())
      {
        var provider = CreateFiltersProvider(lifetime.Lifetime);
        var filters = provider.GetCoverageFilters();
        // With no filter text set, there is one include-all filter, and system assemblies such as
        // System.* are excluded.
        Assert.Equal("*;*;*;*", filters.IncludeFilters.Single().ToString());
        Assert.Contains(filters.ExcludeFilters, f => f.ModuleMask == "System.*");

        // A leading '#' disables a filter and '-' makes it an exclude; the disabled include
        // doesn't count, so include-all is added after it.
        Settings.SetValue((CoverageFilterSettings s) => s.CoverageFilters, "#+App;*;*\n-App;App.Generated*;*");
        filters = provider.GetCoverageFilters();
        Assert.Equal(new[] {"App;*;*;* (disabled)", "*;*;*;*"}, filters.IncludeFilters.Select(f => f.ToString()));
        Assert.Equal("App;App.Generated*;*;*", filters.ExcludeFilters.First().ToString());

        // A fourth part sets the process mask; with ExcludeSystemAssemblies off and no '-' lines,
        // there are no exclude filters at all.
        Settings.SetValue((CoverageFilterSettings s) => s.CoverageFilters, "+App;*;*;app.exe");
        Settings.SetValue((FilteringSettings s) => s.ExcludeSystemAssemblies, false);
        filters = provider.GetCoverageFilters();
        Assert.Equal("App;*;*;app.exe", filters.IncludeFilters.Single().ToString());
        Assert.Empty(filters.ExcludeFilters);

        // Attribute filters are one per line, with '#' marking a disabled one.
        Settings.SetValue((CoverageFilterSettings s) => s.AttributeFilters, "My.ExcludeAttribute\n#Other.Attribute");
        Assert.Equal(new[] {"My.ExcludeAttribute", "Other.Attribute (disabled)"}, provider.GetAttributeFilters().ExcludeFilters.Select(f => f.ToString()));

        // A line with neither '+', '-' nor '#' in front is rejected with a FormatException.
        Settings.SetValue((CoverageFilterSettings s) => s.CoverageFilters, "App;*;*");
        Assert.Throws<FormatException>(() => provider.GetCoverageFilters());
      }
    }

    /// <summary>
    /// Records each value passed to SetGroupingEnabled.
    /// </summary>
    private class GroupingConfigurator : INamespaceGroupingConfigurator
    {
      public List<bool> Calls { get; } = new List<bool>();

      public void SetGroupingEnabled(bool enabled) => Calls.Add(enabled);
    }

    [Fact]
    public void SnapshotContainerBindsFlattenNamespacesToItsSettingAndGroupingFollows()
    {
      using (var lifetime = new LifetimeDefinition())
      {
        var host = new LightContainer();
        host.Register(mySettings);
        var grouping = new GroupingConfigurator();
        // The container gets the settings from the host, the configurator as a supplied object,
        // and scans the assembly of SnapshotPresentationState for its components.
        var container = new SnapshotClientModelContainer(lifetime.Lifetime, host, new object[] {grouping}, new[] {typeof(SnapshotPresentationState).Assembly});
        var state = container.GetComponent<ISnapshotPresentationState>();
        Assert.False(state.FlattenNamespaces.Value);

        // The state follows the setting, and writing the state writes the setting back.
        Settings.SetValue((SnapshotPresentationSettings s) => s.FlattenNamespaces, true);
        Assert.True(state.FlattenNamespaces.Value);
        state.FlattenNamespaces.Value = false;
        Assert.False(Settings.GetValue((SnapshotPresentationSettings s) => s.FlattenNamespaces));
        // Grouping gets the inverse of each change, false for flattening on and true for
        // flattening off, and nothing for the initial value.
        Assert.Equal(new[] {false, true}, grouping.Calls);

        // Without a namespace grouping configurator, the container cannot be built.
        Assert.Throws<InvalidOperationException>(() =>
          new SnapshotClientModelContainer(lifetime.Lifetime, host, new object[0], new[] {typeof(SnapshotPresentationState).Assembly}));
      }
    }

    [Fact]
    public void WorkspaceHostParametersFollowTheDebugSettingAndTheLoggerLevel()
    {
      using (var lifetime = new LifetimeDefinition())
      {
        var parameters = new WorkspaceHostProcessParameters(lifetime.Lifetime, new LoggerProvider(), mySettings);
        Assert.False(parameters.DebugModeEnabled);
        Settings.SetValue((GeneralSettingsKey s) => s.EnableWorkspaceHostDebugInternal, true);
        Assert.True(parameters.DebugModeEnabled);
        // The log level starts as the logger's level and follows a category level set for
        // JetBrains.dotCover.WorkspaceHost, which stays in force until the lifetime ends.
        Assert.Equal(Logger.Level, parameters.LogLevel);
        Logger.SetCategoryLevel(lifetime.Lifetime, "JetBrains.dotCover.WorkspaceHost", LoggingLevel.TRACE);
        Assert.Equal(LoggingLevel.TRACE, parameters.LogLevel);
      }
    }
  }
}
