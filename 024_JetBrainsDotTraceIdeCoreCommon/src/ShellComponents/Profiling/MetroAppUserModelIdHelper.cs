/*
 * Sets and clears the AppUserModelId of a Metro launch argument around a configuration edit.
 * BeforeConfigurationEdit finds the argument's package among those a local host reports and copies
 * the id of the package's first application. AfterConfigurationEdit resets the id to null. Both
 * ignore null configurations and arguments of other kinds.
 */
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Lifetimes;
using JetBrains.Profiler;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Profiler.Windows.HostParameters;
using JetBrains.Util;

namespace JetBrains.DotTrace.Ide.Core.Common.ShellComponents.Profiling
{
  [ShellComponent]
  public class MetroAppUserModelIdHelper
  {
    private readonly IHostManager myHostManager;

    public MetroAppUserModelIdHelper(IHostManager hostManager)
    {
      myHostManager = hostManager;
    }

    public void BeforeConfigurationEdit([CanBeNull] ProfileConfiguration configuration)
    {
      if (configuration == null) return;
      var argument = configuration.Argument as MetroArgument;
      if (argument == null) return;
      var packageFullName = argument.PackageFullName;
      // Without a package name there is nothing to look up, so the id stays as it is.
      if (packageFullName == null) return;

      var localHostParameters = new LocalHostParameters();

      // The host lives only inside this scoped lifetime, which ends once the package list is read;
      // a null list is treated as empty.
      var packages = Lifetime.Using(
        lifetime => HostUtil.CreateHost(localHostParameters, lifetime, myHostManager).GetMetroPackages()) ??
                     EmptyArray<PackageInfo>.Instance;

      // A package that is no longer installed, or an installed package with no applications,
      // leaves the id unchanged.
      var appInfo = packages
        .FirstOrDefault(x => x.FullName == packageFullName)?.Applications
        .FirstOrDefault();

      if (appInfo == null) return;
      argument.AppUserModelId = appInfo.AppUserModelId;
    }

    public void AfterConfigurationEdit([CanBeNull] ProfileConfiguration configuration)
    {
      if (configuration == null) return;
      var argument = configuration.Argument as MetroArgument;
      if (argument == null) return;
      argument.AppUserModelId = null;
    }
  }
}
