/*
 * Default editor that shows no UI and returns inputConfiguration.Clone() rather than the input,
 * ignoring the title, canLaunch and showArguments.
 */
using JetBrains.Application;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Profiler.Configuration;
using JetBrains.DotTrace.Ide.Core.Common.Interfaces;

namespace JetBrains.DotTrace.Ide.Core.Common.ShellComponents.Profiling
{
  [ShellComponent]
  public class ProfileConfigurationEditorBase : IProfileConfigurationEditor
  {
    public virtual ProfileConfiguration EditConfiguration(ProfileConfiguration inputConfiguration, string windowTitle, IDataProvider<bool> canLaunch, bool showArguments)
    {
      return inputConfiguration.Clone();
    }
  }
}
