/*
 * Tells the coverage host controller whether to keep intermediate coverage data, read live from
 * the application-wide KeepIntermediateCoverageResults setting. As a solution component, it is
 * offered in place of the default debug-mode options type.
 */
using JetBrains.Application.Components;
using JetBrains.Application.Settings;
using JetBrains.DataFlow;
using JetBrains.dotCover.Ide.Core.UnitTesting.Model.Interface.HostProvider;
using JetBrains.ProjectModel;
using JetBrains.Lifetimes;
using JetBrains.Annotations;

namespace JetBrains.dotCover.RiderPlugin.Backend.UnitTesting
{
  [SolutionComponent]
  public class RiderCoverageHostControllerDebugModeOptions : ICoverageHostControllerDebugModeOptions, IHideImplementation<DefaultCoverageHostControllerDebugModeOptions>
  {
    private readonly IProperty<bool> myKeepIntermediateData;

    public RiderCoverageHostControllerDebugModeOptions(Lifetime lifetime, ISettingsStore settingsStore)
    {
      myKeepIntermediateData = settingsStore
        .BindToContextLive(lifetime, ContextRange.ApplicationWide)
        .GetValueProperty(lifetime, (RiderUnitTestingSettings s) => s.KeepIntermediateCoverageResults);
    }

    /// <summary>
    /// Reads the bound property on every access, so a change to the setting applies to the next
    /// query.
    /// </summary>
    public bool KeepIntermediateData => myKeepIntermediateData.Value;
  }
}
