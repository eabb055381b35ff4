using JetBrains.Annotations;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Profiler.Configuration;

namespace JetBrains.DotTrace.Ide.Core.Common.Interfaces
{
  /// <summary>
  /// What a profiling is started from; each source keeps its own stored configuration.
  /// </summary>
  public enum ConfigurationSource
  {
    UnitTests,
    ExplicitActionInvocation,
    StartWithDialogDefaults,
  }

  /// <summary>
  /// Builds the configuration of a profiling from the stored one of its source, with or without the user's editing.
  /// </summary>
  public interface IProfileConfigurationManager
  {
    /// <summary>
    /// Shows the editor; null when the user cancels it.
    /// </summary>
    [CanBeNull]
    ProfileConfiguration EditProfileConfiguration(ConfigurationSource source, IdeProfilingConfiguration testConfiguration, string windowTitle);

    /// <summary>
    /// Builds the configuration without the editor; with no current configuration the source's stored one is taken.
    /// </summary>
    ProfileConfiguration BuildProfileConfiguration(ConfigurationSource source, [CanBeNull] ProfileConfiguration currentConfig, IdeProfilingConfiguration existingConfig);
  }

  /// <summary>
  /// The editor of a profiling configuration.
  /// </summary>
  public interface IProfileConfigurationEditor
  {
    /// <summary>
    /// The edited configuration; null when the user cancels.
    /// </summary>
    [CanBeNull]
    ProfileConfiguration EditConfiguration(ProfileConfiguration inputConfiguration, string windowTitle, IDataProvider<bool> canLaunch, bool showArguments);
  }
}
