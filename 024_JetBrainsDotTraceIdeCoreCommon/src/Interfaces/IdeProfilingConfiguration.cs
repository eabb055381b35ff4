/*
 * Combines an optional profiling argument and optional overrides with a user's
 * ProfileConfiguration, producing a configuration to run and later a cleaned one. Create and
 * CreateEmpty set no overrides, while CreateUnitTestConfiguration can add a control kind, remote
 * endpoint, environment variables and a chain profiler. BuildConfiguration works on a Clone() of
 * the user configuration: it fills in missing host and core options, applies the stored values,
 * and swaps in a clone of the stored argument that inherits the user's child-process flag and
 * scope. CleanupConfiguration also works on a Clone(), restoring the start flag, control kind and
 * endpoint from an earlier cleaned configuration and rebuilding the argument section.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Configuration.Argument;
using JetBrains.Profiler.Configuration.Options;
using JetBrains.Profiler.Windows;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Profiler.Windows.Info;
using JetBrains.Profiler.Windows.Options;
using JetBrains.Util;

namespace JetBrains.DotTrace.Ide.Core.Common.Interfaces
{
  public class IdeProfilingConfiguration
  {
    [CanBeNull]
    private readonly IArgument myArgument;
    /// <summary>
    /// Set only by CreateUnitTestConfiguration; when null, neither Build nor Cleanup touches the
    /// control kind, the remote endpoint or the start-immediately flag.
    /// </summary>
    private readonly ControlKind? myOverridenControlKind;
    private readonly string myOverridenRemoteEndpoint;
    [CanBeNull]
    private readonly KeyValueItem[] myEnvVars;
    private readonly System.Guid? myChainProfiler;

    /// <summary>
    /// Creates <see cref="IdeProfilingConfiguration" /> instance for the given argument.
    /// </summary>
    public static IdeProfilingConfiguration Create([CanBeNull] IArgument argument, [CanBeNull] KeyValueItem[] envVars = null)
    {
      return new IdeProfilingConfiguration(argument, false, null, null, envVars, null);
    }

    /// <summary>
    /// Creates <see cref="IdeProfilingConfiguration" /> that is used for executing unit tests.
    /// </summary>
    public static IdeProfilingConfiguration CreateUnitTestConfiguration([CanBeNull] IArgument argument,
      ControlKind? overridenControlKind,
      string overridenRemoteEndpoint,
      IDictionary<string, string> additionalEnvironment,
      System.Guid? chainProfiler
      )
    {
      // additionalEnvironment must not be null, since Select throws ArgumentNullException on a
      // null source.
      var envVars = additionalEnvironment.Select(kvp => new KeyValueItem { Key = kvp.Key, Value = kvp.Value }).ToArray();
      return new IdeProfilingConfiguration(argument, true, overridenControlKind, overridenRemoteEndpoint, envVars, chainProfiler);
    }

    /// <summary>
    /// Creates empty <see cref="IdeProfilingConfiguration" /> instance.
    /// </summary>
    public static IdeProfilingConfiguration CreateEmpty()
    {
      // With no argument and no environment variables, BuildConfiguration sets Argument to null
      // and changes little else.
      return Create(null);
    }

    private IdeProfilingConfiguration([CanBeNull] IArgument argument, bool isUnitTestConfiguration, ControlKind? overridenControlKind, string overridenRemoteEndpoint, [CanBeNull] KeyValueItem[] envVars, System.Guid? chainProfiler)
    {
      myArgument = argument;
      IsUnitTestConfiguration = isUnitTestConfiguration;
      myOverridenControlKind = overridenControlKind;
      myOverridenRemoteEndpoint = overridenRemoteEndpoint;
      myEnvVars = envVars;
      myChainProfiler = chainProfiler;
    }

    public bool HasArgument => myArgument != null;

    public bool IsUnitTestConfiguration { get; }

    public ProfileConfiguration BuildConfiguration([NotNull] ProfileConfiguration userConfiguration)
    {
      userConfiguration = userConfiguration.Clone();
      if (userConfiguration.HostOptions == null)
        userConfiguration.HostOptions = new HostOptions();
      if (userConfiguration.CoreOptions == null)
        userConfiguration.CoreOptions = new CoreOptions();
      if (myEnvVars != null)
      {
        // The cast needs CoreOptions to be a concrete CoreOptions, which holds at least when it
        // was created just above.
        var coreOptions = (CoreOptions)userConfiguration.CoreOptions;
        // ToArray gives the configuration its own array, so later writes to it do not reach
        // myEnvVars.
        coreOptions.AdditionalEnvironmentVariables = myEnvVars.ToArray();
      }
      userConfiguration.HostOptions.ReprofileDisableReason = IsUnitTestConfiguration ? ReprofileDisableReason.UnitTesting : ReprofileDisableReason.None;
      if (myArgument != null)
      {
        // If argument section is defined then take profiling info from physical
        // configuration and clone it to argument section.
        var argument = myArgument.Clone();
        // The child-process flag and scope come from the user's argument, not the stored one: a
        // user StandaloneArgument with true and scope S makes a stored CoreClrArgument clone get
        // true and S; an argument of another type yields false and a null scope.
        SetProfileChildProcessesInfo(argument, GetProfileChildProcessesInfo(userConfiguration.Argument));
        userConfiguration.Argument = argument;
      }
      else
      {
        // There is no argument section.
        // Means that we're starting to profile from IDE environment, and argument information will be set later.
        userConfiguration.Argument = null;
      }

      if (myOverridenControlKind != null)
      {
        // The start flag is true only when the overridden kind is ControlKind's zero value.
        SetStartImmediatelyFlag(userConfiguration, myOverridenControlKind == default(ControlKind));
        SetCoreOptions(userConfiguration, myOverridenControlKind.Value, myOverridenRemoteEndpoint);
      }
      if (myChainProfiler != null)
      {
        // Safe to cast here because CoreOptions was guaranteed non-null above.
        var coreOptions = (CoreOptions)userConfiguration.CoreOptions;
        coreOptions.ChainProfiler = myChainProfiler;
      }
      return userConfiguration;
    }

    [NotNull]
    public ProfileConfiguration CleanupConfiguration([NotNull] ProfileConfiguration sourceConfiguration, [NotNull] ProfileConfiguration previousCleanedConfiguration)
    {
      var configClone = sourceConfiguration.Clone();

      // Runs before argument restoration and is independent of it; it does nothing unless a
      // control kind was overridden.
      CleanupControlKindAndStartImmediately(configClone, previousCleanedConfiguration);

      // If process started from IDE, argument section existed and was removed by 'prepare' stage of snapshot.
      // Restore them after mangling profiling info.
      if (myArgument != null)
        CleanupArguments(configClone, previousCleanedConfiguration);

      return configClone;
    }

    private static void CleanupArguments(ProfileConfiguration resultConfig, ProfileConfiguration prevCleanedConfig)
    {
      // One of the four known argument types becomes a new StandaloneArgument keeping only its
      // child-process flag and scope; any other argument, including null, is replaced by the
      // previous cleaned configuration's argument reference.
      var oldInfo = GetProfileChildProcessesInfo(resultConfig.Argument);
      if (oldInfo.First != null)
      {
        resultConfig.Argument = new StandaloneArgument
          {
            ProfileChildProcesses = oldInfo.First.Value,
            Scope = oldInfo.Second,
          };
      }
      else
      {
        resultConfig.Argument = prevCleanedConfig.Argument;
      }
    }

    private void CleanupControlKindAndStartImmediately([NotNull] ProfileConfiguration configToCleanup, [NotNull] ProfileConfiguration prevCleanedConfig)
    {
      if (myOverridenControlKind == null)
        return;

      SetStartImmediatelyFlag(configToCleanup, GetStartImmediatelyFlag(prevCleanedConfig));
      // If the previous configuration has no CoreOptions, the kind falls back to ControlKind's
      // zero value and the endpoint to null.
      SetCoreOptions(configToCleanup, prevCleanedConfig.CoreOptions?.ControlKind ?? default(ControlKind), prevCleanedConfig.CoreOptions?.RemoteEndPoint);
    }

    private static void SetCoreOptions(ProfileConfiguration configuration, ControlKind kind, string remoteEndPoint)
    {
      if (configuration.CoreOptions == null)
        configuration.CoreOptions = new CoreOptions();
      configuration.CoreOptions.ControlKind = kind;
      configuration.CoreOptions.RemoteEndPoint = remoteEndPoint;
    }

    private static void SetStartImmediatelyFlag(ProfileConfiguration configuration, bool startImmediately)
    {
      // Info of any other type, including null, is left unchanged.
      switch (configuration.Info)
      {
        case PerformanceInfo pInfo:
          pInfo.StartImmediately = startImmediately;
          break;
        case TimelineInfo tInfo:
          tInfo.StartImmediately = startImmediately;
          break;
      }
    }

    private static bool GetStartImmediatelyFlag(ProfileConfiguration previousCleanedConfiguration)
    {
      switch (previousCleanedConfiguration.Info)
      {
        case PerformanceInfo pInfo:
          return pInfo.StartImmediately;
        case TimelineInfo tInfo:
          return tInfo.StartImmediately;
      }
      // Reached when Info is neither performance nor timeline, so such configurations are treated
      // as starting immediately.
      return true;
    }

    /// <summary>
    /// Returns (null, null) for null or unrecognised arguments, which callers read as "no info".
    /// </summary>
    private static Pair<bool?, ScopeArgument> GetProfileChildProcessesInfo(IArgument argument)
    {
      switch (argument)
      {
        case StandaloneArgument standalone:
          return Pair.Of<bool?, ScopeArgument>(standalone.ProfileChildProcesses, standalone.Scope);
        case CoreClrArgument coreClr:
          return Pair.Of<bool?, ScopeArgument>(coreClr.ProfileChildProcesses, coreClr.Scope);
        case MonoArgument mono:
          return Pair.Of<bool?, ScopeArgument>(mono.ProfileChildProcesses, mono.Scope);
        case UnityArgument unity:
          return Pair.Of<bool?, ScopeArgument>(unity.ProfileChildProcesses, unity.Scope);
      }
      return Pair.Of<bool?, ScopeArgument>(null, null);
    }

    private static void SetProfileChildProcessesInfo(IArgument argument, Pair<bool?, ScopeArgument> profileChildProcessInfo)
    {
      switch (argument)
      {
        case StandaloneArgument standalone:
          // A null flag becomes false through GetValueOrDefault.
          standalone.ProfileChildProcesses = profileChildProcessInfo.First.GetValueOrDefault();
          standalone.Scope = profileChildProcessInfo.Second;
          break;
        case CoreClrArgument coreclr:
          coreclr.ProfileChildProcesses = profileChildProcessInfo.First.GetValueOrDefault();
          coreclr.Scope = profileChildProcessInfo.Second;
          break;
        case MonoArgument mono:
          mono.ProfileChildProcesses = profileChildProcessInfo.First.GetValueOrDefault();
          mono.Scope = profileChildProcessInfo.Second;
          break;
        case UnityArgument unity:
          unity.ProfileChildProcesses = profileChildProcessInfo.First.GetValueOrDefault();
          unity.Scope = profileChildProcessInfo.Second;
          break;
      }
    }
  }
}
