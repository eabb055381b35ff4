/*
 * Handles frontend requests to launch and profile an application. Each request becomes a profile
 * configuration that is passed to the session launcher. BuildConfiguration normalises the paths
 * and lets CreateArgument choose a launch argument from the runtime and project kind. It then
 * builds the configuration from dialog defaults and overwrites its additional environment
 * variables with the request's. The OS and runtime come from the host model at the moment each
 * request arrives.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Configuration.Argument;
using JetBrains.Profiler.Windows;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Profiler.Windows.Argument.Utils;
using JetBrains.Profiler.Windows.Options;
using JetBrains.Profiler.Configuration.Options;
using JetBrains.Rider.Model;
using JetBrains.Lifetimes;
using JetBrains.DotTrace.Ide.Core.Common.Interfaces;
using JetBrains.Util.Logging;
using JetBrains.Util;
using JetBrains.ReSharper.Host.Features.Toolset;
using JetBrains.ProjectModel;
using ProjectProperties = JetBrains.Rider.Model.ProjectProperties;

namespace JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local.Controller
{
  [SolutionComponent]
  public class RiderDotTraceStartProfiling
  {
    private readonly IProfileConfigurationManager myConfigurationManager;
    private readonly IRiderSolutionToolset myRiderSolutionToolset;

    private readonly ILogger myLogger = Logger.GetLogger<RiderDotTraceStartProfiling>();

    public RiderDotTraceStartProfiling(Lifetime lifetime, RiderDotTraceHost host,
      RiderSessionLauncher sessionLauncher,
      IProfileConfigurationManager configurationManager,
      IRiderSolutionToolset riderSolutionToolset)
    {
      myConfigurationManager = configurationManager;
      myRiderSolutionToolset = riderSolutionToolset;
      host.RdHost.ProfileRequest.Advise(lifetime, request =>
      {
        // The value is read per request, so a change to the host's OS and runtime after
        // construction is picked up.
        var osAndRuntime = host.RdHost.OsAndRuntime.Value;
        myLogger.Info("{0}, osAndRuntime {1}", request, osAndRuntime);
        // The launcher is called with whatever BuildConfiguration returns; this handler applies no
        // null or validity check.
        var configuration = BuildConfiguration(request, osAndRuntime);
        sessionLauncher.StartNewSession(configuration, host);
      });
    }

    private ProfileConfiguration BuildConfiguration(DotTraceProfileRequest request,
      [NotNull] OsAndRuntime osAndRuntime)
    {
      // Parsing and re-printing puts both paths into the file-system path format used by the
      // profiler arguments.
      var exePath = FileSystemPath.Parse(request.Path).ToString();
      var workDir = FileSystemPath.Parse(request.WorkDir).ToString();

      // CreateArgument can return null, for IIS Express when no config path is parsed. The trace
      // below checks for that before serialising the argument.
      var argument = CreateArgument(request.ProjectProperties, osAndRuntime.Runtime, request.Arguments,
        request.UseExternalConsole, workDir, exePath);

      var configuration =
        myConfigurationManager.BuildProfileConfiguration(
          ConfigurationSource.StartWithDialogDefaults, null,
          IdeProfilingConfiguration.Create(argument));

      // This runs after the configuration is built, so the request's variables replace whatever
      // the defaults supplied.
      AddEnvironmentVariables(configuration, request.EnvironmentVariables);

      if (myLogger.IsTraceEnabled())
      {
        if (argument != null)
          myLogger.Trace("ArgumentXML: {0}", HostXmlUtil.ToXmlString(argument));
        myLogger.Trace("ConfigurationXML: {0}", HostXmlUtil.ToXmlString(configuration));
      }

      return configuration;
    }

    private static void AddEnvironmentVariables(ProfileConfiguration configuration, IEnumerable<EnvironmentVariable> requestEnvironmentVariables)
    {
      // If CoreOptions is null or is not a CoreOptions instance, a fresh CoreOptions replaces it,
      // and any settings on the old object are not carried over.
      var clrCoreOptions = configuration.CoreOptions as CoreOptions ?? new CoreOptions();
      // The array is assigned rather than appended to, so an empty request list leaves no
      // additional variables.
      clrCoreOptions.AdditionalEnvironmentVariables = requestEnvironmentVariables.Select(pair =>
        new KeyValueItem {Key = pair.Key, Value = pair.Value}).ToArray();
      configuration.CoreOptions = clrCoreOptions;
    }

    [CanBeNull]
    private IArgument CreateArgument([CanBeNull] ProjectProperties projectProperties, Runtime runtime, string arguments,
      bool useExternalConsole, string workDir, string exePath)
    {
      // Mono and Unity are chosen from the runtime alone, before project properties are consulted.
      // Their Mono runtime path comes from the solution toolset and is null when no runtime is
      // found.
      if (runtime == Runtime.Mono)
      {
        return new MonoArgument
        {
          Arguments = arguments,
          WorkingDirectory = workDir,
          FileName = exePath,
          UseExternalConsole = useExternalConsole,
          MonoRuntimePath = myRiderSolutionToolset?.GetMonoRuntime()?.ExePath?.ToString()
        };
      }
      if (runtime == Runtime.Unity)
      {
        return new UnityArgument()
        {
          Arguments = arguments,
          WorkingDirectory = workDir,
          FileName = exePath,
          UseExternalConsole = useExternalConsole,
          MonoRuntimePath = myRiderSolutionToolset?.GetMonoRuntime()?.ExePath?.ToString()
        };
      }

      // Browser launch is enabled only on Windows. It applies to both the .NET Core and IIS
      // Express branches.
      var canRunBrowser = PlatformUtil.RuntimePlatform == PlatformUtil.Platform.Windows;

      if (projectProperties != null)
      {
        switch (projectProperties.RunnableProjectKind)
        {
            case RunnableProjectKind.DotNetCoreApplication:
              // A .NET Core project that fails IsNetCoreApp breaks out of the switch and falls
              // back to a standalone argument.
              if (IsNetCoreApp(exePath, projectProperties))
              {
                return new CoreClrArgument
                {
                  Arguments = arguments,
                  WorkingDirectory = workDir,
                  FileName = exePath,
                  UseExternalConsole = useExternalConsole,
                  RunBrowser = canRunBrowser && projectProperties.RunBrowser,
                  RunBrowserArgument = IISConfigurationBuilderUtil.GetBrowserArgument(projectProperties.Url)
                };
              }

              break;
            case RunnableProjectKind.IisExpress:
              // The port and config path are parsed from the request's command-line arguments.
              // Without a config path no IIS Express argument can be built.
              IISConfigurationBuilderUtil.ParseCommandLine_IISExpress(arguments, out var iisPortArgument, out var iisConfigPath);
              if (iisConfigPath == null)
                return null;
              return IISConfigurationBuilderUtil.MakeIISExpressArgument(exePath, iisPortArgument, iisConfigPath, projectProperties.Url,
                canRunBrowser && projectProperties.RunBrowser);
        }
      }
      // This fallback covers missing project properties, unmatched project kinds and .NET Core
      // projects that fail IsNetCoreApp.
      return new StandaloneArgument
      {
        Arguments = arguments,
        WorkingDirectory = workDir,
        FileName = exePath,
        UseExternalConsole = useExternalConsole
      };
    }

    /// <summary>
    /// Returns true for "App.dll" or for a TargetFramework such as "netcoreapp3.1", matched
    /// case-insensitively. An ".exe" targeting "net5.0" returns false and is launched standalone.
    /// </summary>
    private static bool IsNetCoreApp(string exePath, ProjectProperties projectProperties)
    {
      return exePath.EndsWith(".dll") ||
             projectProperties.TargetFramework.ToLower(CultureInfo.InvariantCulture).Contains("netcoreapp");
    }
  }
}
