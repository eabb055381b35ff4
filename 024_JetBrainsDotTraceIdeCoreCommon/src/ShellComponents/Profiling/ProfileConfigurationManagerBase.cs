/*
 * Edits and builds profile configurations for a configuration source; storage is left to virtual
 * hooks. Here the hooks do nothing, or return a local-host timeline default.
 * EditProfileConfiguration tunes the stored configuration, fills the Metro id for unit tests and
 * passes the result to the editor. A null editor result cancels without saving.
 * BuildProfileConfiguration does the same tuning without an editor and clears the Metro id for
 * unit tests.
 */
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Windows.HostParameters;
using JetBrains.Profiler.Windows.Info;
using JetBrains.DotTrace.Ide.Core.Common.Interfaces;

namespace JetBrains.DotTrace.Ide.Core.Common.ShellComponents.Profiling
{
  [ShellComponent]
  public class ProfileConfigurationManagerBase : IProfileConfigurationManager
  {
    private readonly IProfileConfigurationEditor myProfileConfigurationEditor;
    private readonly IDataProvider<bool> myCanStartProvider;
    private readonly MetroAppUserModelIdHelper myMetroAppUserModelIdHelper;

    /// <summary>
    /// Protected, so only subclasses can create the class; the can-start provider is captured once
    /// and handed to every edit.
    /// </summary>
    protected ProfileConfigurationManagerBase(MetroAppUserModelIdHelper metroAppUserModelIdHelper,
      IProfileConfigurationEditor profileConfigurationEditor,
      ICanStartProfiling canStartProfiling)
    {
      myMetroAppUserModelIdHelper = metroAppUserModelIdHelper;
      myProfileConfigurationEditor = profileConfigurationEditor;
      myCanStartProvider = canStartProfiling.CanStartProvider;
    }

    [CanBeNull]
    public ProfileConfiguration EditProfileConfiguration(ConfigurationSource source, IdeProfilingConfiguration testConfiguration, string windowTitle)
    {
      var currentProfileConfiguration = GetProfileConfiguration(source);
      var tuned = testConfiguration.BuildConfiguration(currentProfileConfiguration);
      if (testConfiguration.IsUnitTestConfiguration)
        myMetroAppUserModelIdHelper.BeforeConfigurationEdit(tuned);

      // The editor hides arguments for unit-test configurations.
      var newConfiguration = myProfileConfigurationEditor.EditConfiguration(tuned, windowTitle, myCanStartProvider, !testConfiguration.IsUnitTestConfiguration);
      if (newConfiguration == null)
        return null;

      // The edit is cleaned up against the stored configuration, and the cleaned copy is saved and
      // reported, but the caller gets the edited configuration before cleanup.
      var clearedConfiguration = testConfiguration.CleanupConfiguration(newConfiguration, currentProfileConfiguration);
      SetProfileConfiguration(source, clearedConfiguration);
      ProfileConfigurationUpdatedByUser(source, clearedConfiguration);

      return newConfiguration;
    }

    protected static ProfileConfiguration BuildDefaultConfiguration()
    {
      return new ProfileConfiguration
             {
               HostParameters = new LocalHostParameters(),
               Info = new TimelineInfo()
             };
    }

    protected virtual void SetProfileConfiguration(ConfigurationSource source, ProfileConfiguration clearedConfiguration)
    {
    }

    protected virtual ProfileConfiguration GetProfileConfiguration(ConfigurationSource source)
    {
      return BuildDefaultConfiguration();
    }

    protected virtual void ProfileConfigurationUpdatedByUser(ConfigurationSource source, ProfileConfiguration clearedConfiguration)
    {
    }

    public ProfileConfiguration BuildProfileConfiguration(ConfigurationSource source, [CanBeNull] ProfileConfiguration currentConfig, IdeProfilingConfiguration existingConfig)
    {
      var defaultConfig = GetProfileConfiguration(source);
      // A null currentConfig starts from a clone of the defaults, so tuning does not change
      // defaultConfig, which the cleanup below still uses.
      if (currentConfig == null)
        currentConfig = defaultConfig.Clone();

      currentConfig = existingConfig.BuildConfiguration(currentConfig);

      if (existingConfig.IsUnitTestConfiguration)
        myMetroAppUserModelIdHelper.AfterConfigurationEdit(currentConfig);

      // Saves the result without calling ProfileConfigurationUpdatedByUser and returns the
      // configuration before cleanup.
      var clearedConfiguration = existingConfig.CleanupConfiguration(currentConfig, defaultConfig);
      SetProfileConfiguration(source, clearedConfiguration);
      return currentConfig;
    }
  }
}
