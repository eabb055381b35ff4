/*
 * Registers shell-level UI pieces for the Rider host. One builder creates a single RiderHostUI on
 * the shell's threading and passes it as both UIComponents arguments. A data-rule provider
 * registers itself with Rider's provider for the given lifetime. An extension turns a template
 * entry into a view with a host-transformed icon.
 */
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Threading;
using JetBrains.IDE.UI;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Configurations;
using JetBrains.Profiler.ProfilingSessions.Sessions;
using JetBrains.Profiler.ProfilingSessions.ShellComponents.Sessions;
using JetBrains.Rider.Model;

namespace JetBrains.DotTrace.Ide.Rider.ShellComponents
{
    [ShellComponent]
    public class RiderUIComponentsBuilder : UIComponentsBuilderBase
    {
        private readonly IThreading myThreading;

        public RiderUIComponentsBuilder(IThreading threading)
        {
            myThreading = threading;
        }

        public override UIComponents Build()
        {
            var riderHostUI = new RiderHostUI(myThreading);
            // The same RiderHostUI instance fills both UIComponents roles.
            return new UIComponents(riderHostUI, riderHostUI);
        }
    }

    [ShellComponent]
    public class ShellDataRulesProvider :
        RiderBeControlsDataRuleProvider,
        IRiderDataRuleProviderPerShell
    {
        public ShellDataRulesProvider(Lifetime lifetime, RiderDataRuleProvider riderDataRuleProvider)
        {
            // Registration is scoped to the constructor's lifetime, so the provider stays
            // registered only while that lifetime is alive.
            riderDataRuleProvider.AddDataRuleProvider(lifetime, this);
        }
    }
}

namespace JetBrains.DotTrace.Ide.Rider.ProfilingConfigurations
{
    public static class TemplatesEx
    {
        [NotNull]
        public static TemplateView ToView([NotNull] this TemplateEntry entry, [NotNull] IconHostBase iconHostBase)
        {
            // Copies the id and name, and converts the icon id through the icon host for the view.
            return new TemplateView(entry.Id, entry.Name, iconHostBase.Transform(entry.IconId));
        }
    }
}
