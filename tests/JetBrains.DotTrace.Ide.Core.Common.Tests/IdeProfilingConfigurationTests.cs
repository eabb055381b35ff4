using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.DotTrace.Ide.Core.Common.Interfaces;
using JetBrains.DotTrace.Ide.Core.Common.ShellComponents.Profiling;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Configuration.Options;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Windows;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Profiler.Windows.Info;
using JetBrains.Profiler.Windows.Options;
using Xunit;

namespace JetBrains.DotTrace.Ide.Core.Common.Tests
{
  public class IdeProfilingConfigurationTests
  {
    private static ProfileConfiguration UserConfiguration() => new ProfileConfiguration
    {
      Info = new PerformanceInfo {StartImmediately = true},
      CoreOptions = new CoreOptions {ControlKind = ControlKind.Manual, RemoteEndPoint = "user", AdditionalEnvironmentVariables = new[] {new KeyValueItem {Key = "USER", Value = "1"}}},
      Argument = new MonoArgument {ProfileChildProcesses = true, Scope = new ScopeArgument()},
    };

    /// <summary>
    /// A unit-test run takes the test's argument with the user's child-process settings, the test's environment,
    /// control kind and chain profiler; undoing it takes the control kind and start flag back from the previous
    /// configuration and keeps only the child-process settings of the argument. The user's configuration is untouched.
    /// </summary>
    [Fact]
    public void UnitTestConfigurationIsBuiltAndUndone()
    {
      var user = UserConfiguration();
      var chainProfiler = Guid.NewGuid();
      var test = IdeProfilingConfiguration.CreateUnitTestConfiguration(new StandaloneArgument {FileName = "runner"}, ControlKind.Process, "endpoint",
        new Dictionary<string, string> {{"TEST", "2"}}, chainProfiler);

      var built = test.BuildConfiguration(user);

      var argument = Assert.IsType<StandaloneArgument>(built.Argument);
      Assert.Equal("runner", argument.FileName);
      Assert.True(argument.ProfileChildProcesses);
      Assert.Same(((MonoArgument) user.Argument).Scope, argument.Scope);
      var coreOptions = (CoreOptions) built.CoreOptions;
      Assert.Equal(new[] {"TEST=2"}, coreOptions.AdditionalEnvironmentVariables.Select(v => v.Key + "=" + v.Value));
      Assert.Equal((ControlKind.Process, "endpoint", chainProfiler), (coreOptions.ControlKind, coreOptions.RemoteEndPoint, coreOptions.ChainProfiler));
      Assert.False(((PerformanceInfo) built.Info).StartImmediately);
      Assert.Equal(ReprofileDisableReason.UnitTesting, built.HostOptions.ReprofileDisableReason);
      Assert.Equal((ControlKind.Manual, "user"), (user.CoreOptions.ControlKind, user.CoreOptions.RemoteEndPoint));
      Assert.True(((PerformanceInfo) user.Info).StartImmediately);
      Assert.IsType<MonoArgument>(user.Argument);

      var undone = test.CleanupConfiguration(built, user);

      Assert.Equal((ControlKind.Manual, "user"), (undone.CoreOptions.ControlKind, undone.CoreOptions.RemoteEndPoint));
      Assert.True(((PerformanceInfo) undone.Info).StartImmediately);
      var undoneArgument = Assert.IsType<StandaloneArgument>(undone.Argument);
      Assert.Null(undoneArgument.FileName);
      Assert.True(undoneArgument.ProfileChildProcesses);
      Assert.Equal((ControlKind.Process, "endpoint"), (built.CoreOptions.ControlKind, built.CoreOptions.RemoteEndPoint));
    }

    /// <summary>
    /// Started from the IDE, a configuration has no argument yet and may be profiled again; overriding the control
    /// kind with manual control starts measuring at once.
    /// </summary>
    [Fact]
    public void ConfigurationWithoutArgumentOrWithManualControl()
    {
      var fromIde = IdeProfilingConfiguration.CreateEmpty().BuildConfiguration(UserConfiguration());
      Assert.Null(fromIde.Argument);
      Assert.Equal(ReprofileDisableReason.None, fromIde.HostOptions.ReprofileDisableReason);
      Assert.Equal("USER", ((CoreOptions) fromIde.CoreOptions).AdditionalEnvironmentVariables.Single().Key);

      var user = UserConfiguration();
      ((PerformanceInfo) user.Info).StartImmediately = false;
      var manual = IdeProfilingConfiguration.CreateUnitTestConfiguration(null, ControlKind.Manual, null, new Dictionary<string, string>(), null)
        .BuildConfiguration(user);
      Assert.True(((PerformanceInfo) manual.Info).StartImmediately);
    }

    /// <summary>
    /// An argument whose child-process settings are not known (a Windows Store app's) is replaced by the previous
    /// configuration's when undone.
    /// </summary>
    [Fact]
    public void UnknownArgumentIsTakenBackFromThePreviousConfiguration()
    {
      var previous = UserConfiguration();
      var test = IdeProfilingConfiguration.Create(new MetroArgument {PackageFullName = "package"});
      var built = test.BuildConfiguration(previous);
      Assert.Equal("package", ((MetroArgument) built.Argument).PackageFullName);

      Assert.Same(previous.Argument, test.CleanupConfiguration(built, previous).Argument);
    }

    /// <summary>
    /// Before a Windows Store app's configuration is edited, a package that is no longer installed leaves its app id as
    /// it is.
    /// </summary>
    [Fact]
    public void UninstalledPackageLeavesTheAppIdAsItIs()
    {
      var configuration = new ProfileConfiguration {Argument = new MetroArgument {PackageFullName = "package", AppUserModelId = "app"}};
      new MetroAppUserModelIdHelper(new HostManager()).BeforeConfigurationEdit(configuration);
      Assert.Equal("app", ((MetroArgument) configuration.Argument).AppUserModelId);
    }
  }
}
