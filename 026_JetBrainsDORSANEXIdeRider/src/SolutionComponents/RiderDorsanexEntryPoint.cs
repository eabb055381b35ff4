/*
 * Keeps the application-wide on/off setting and the solution's model in step in both directions.
 * For each period the setting is on, it builds a scope and a run monitor tied to that period.
 * Requests on model.SetEnabled write the setting, which then flows back into model.Enabled.
 */
using DORSANEX.Plugin;
using DORSANEX.Plugin.Settings;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.Components;
using JetBrains.Application.Settings;
using JetBrains.Collections.Viewable;
using JetBrains.Common.Ide.Core.SolutionComponents;
using JetBrains.DataFlow;
using JetBrains.DORSANEX.Ide.Rider.Assembler;
using JetBrains.DORSANEX.Ide.Rider.IdeEvents;
using JetBrains.IDE.UI.Extensions;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Host.Env;
using JetBrains.ReSharper.Host.Features;
using JetBrains.Rider.Model;

namespace JetBrains.DORSANEX.Ide.Rider.SolutionComponents
{
    [SolutionComponent]
    public class RiderDorsanexEntryPoint
    {
        public RiderDorsanexEntryPoint(
            Lifetime lifetime,
            IComponentContainer container,
            ISettingsStore settingsStore)
        {
            var model = container.GetComponent<SolutionModel>().GetCurrentSolution().GetDorsanexModel();
            // The binding is application-wide, so the on/off value does not depend on which
            // solution is open.
            var dorsanexSettings = settingsStore.BindToContextLive(lifetime, ContextRange.ApplicationWide);
            var isEnabledSettings = dorsanexSettings.GetValueProperty(lifetime, DorsanexSettings.IsEnabledExpr);
            
            // The "on/off" setting flows into the model's own "on/off" property.
            isEnabledSettings.FlowIntoRd(lifetime, model.Enabled);
            // View hands each value a lifetime that ends when the value changes, so objects built
            // inside end at switch-off.
            model.Enabled.View(lifetime, (dorsanexLifetime, isEnabled) =>
            {
                if (!isEnabled)
                    return;

                var dorsanexScope = new RiderDorsanexScope(dorsanexLifetime, new BuildMonitor(), container);
                // Both objects receive dorsanexLifetime, binding them to this on period.
                var runMonitor = new RunMonitor(dorsanexLifetime, model, dorsanexScope);
            });

            // Handle requests to change the "on/off" setting.
            model.SetEnabled.Advise(lifetime, isEnabled =>
            {
                // The new value reaches model.Enabled through FlowIntoRd.
                isEnabledSettings.Value = isEnabled;
            });
        }
    }
    
    /// <summary>
    /// Loads this component only where the Rider feature, DORSANEX and common IDE zones are all present.
    /// </summary>
    [ZoneMarker]
    public class ZoneMarker : IRequire<IRiderFeatureZone>, IRequire<IDorsanexZone>, IRequire<IDotCommonIdeZone>
    {
    }
}
