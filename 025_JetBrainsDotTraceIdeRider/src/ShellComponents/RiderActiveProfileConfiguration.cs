using System.Collections.Generic;
using System.Linq;
using JetBrains.Application;
using JetBrains.Collections.Viewable;
using JetBrains.DotTrace.DataStructures.resources.DotTraceCore.ThemedIcons;
using JetBrains.DotTrace.Ide.Core.Common.Interfaces;
using JetBrains.DotTrace.Ide.Core.Common.ShellComponents.Profiling;
using JetBrains.DotTrace.Ide.Rider.ProfilingConfigurations;
using JetBrains.DotTrace.Ide.Rider.SolutionComponents.Local;
using JetBrains.IDE.UI;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Configuration.Options;
using JetBrains.Profiler.Configurations;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Profiler.Windows.HostParameters;
using JetBrains.Profiler.Windows.Info;
using JetBrains.Rider.Model;
using JetBrains.UI.Icons;

namespace JetBrains.DotTrace.Ide.Rider.ShellComponents
{
  /// <summary>
  /// The profiling configuration the IDE's profilings start with, one of the user's configurations, and its editor. The
  /// front end lists the templates (the kinds of profiling the option tree offers for its OS, action and runtime),
  /// chooses one, and gets the editor of its configuration; profilings take the chosen configuration.
  /// </summary>
  [ShellComponent]
  public class RiderActiveProfileConfiguration : ProfileConfigurationManagerBase
  {
    private static readonly Dictionary<string, string> ourTemplateNames = new Dictionary<string, string>
    {
      {"Sampling", "Sampling"},
      {"Tracing", "Tracing"},
      {"LineByLine", "Line-by-line"},
      {"Timeline", "Timeline"},
      {"SamplingLinux", "Sampling"},
      {"SamplingLinuxExperimental", "Sampling (experimental)"},
      {"MonoTimeline", "Timeline"},
      {"UnityTimeline", "Timeline"},
    };

    private readonly object myLock = new object();
    private readonly IconHostBase myIconHost;
    private readonly Dictionary<string, ConfigurationEntry> myEntries = new Dictionary<string, ConfigurationEntry>();
    private ConfigurationEntry myActive;

    public RiderActiveProfileConfiguration(MetroAppUserModelIdHelper metroAppUserModelIdHelper, IProfileConfigurationEditor profileConfigurationEditor,
      ICanStartProfiling canStartProfiling, IconHostBase iconHost)
      : base(metroAppUserModelIdHelper, profileConfigurationEditor, canStartProfiling)
    {
      myIconHost = iconHost;
    }

    /// <summary>The chosen configuration; null until a template is chosen.</summary>
    public ConfigurationEntry Active
    {
      get
      {
        lock (myLock) return myActive;
      }
    }

    /// <summary>The templates the option tree offers for the OS, action and runtime; none for an OS or action it has no branch for.</summary>
    public static IReadOnlyList<TemplateEntry> GetTemplates(Os os, ProfilingAction action, JetBrains.Rider.Model.Runtime runtime)
    {
      if (!Root.Instance.ChildrenDict.TryGetValue(os, out var osNode) ||
          !((DictNode<ProfilingAction>) osNode).ChildrenDict.TryGetValue(action, out var actionNode))
        return new TemplateEntry[0];
      var runtimes = ((DictNode<JetBrains.Rider.Model.Runtime>) actionNode).ChildrenDict;
      if (!runtimes.TryGetValue(runtime, out var runtimeNode) && !runtimes.TryGetValue(JetBrains.Rider.Model.Runtime.Any, out runtimeNode))
        return new TemplateEntry[0];
      return runtimeNode.Children.Select(kind => new TemplateEntry(kind.GetType().Name, ourTemplateNames[kind.GetType().Name], IconOf(kind), kind)).ToList();
    }

    /// <summary>
    /// Serves the solution's front end while the lifetime lives: the templates of its OS, action and runtime, and the
    /// editor of the chosen template's configuration (with a notice when that template doesn't apply to them).
    /// </summary>
    public void RegisterSolutionDependencies(Lifetime lifetime, RiderDotTraceHost host)
    {
      var model = host.RdHost;
      void PublishTemplates()
      {
        var osAndRuntime = model.OsAndRuntime.Value;
        model.ConfigurationTemplates.Value = osAndRuntime == null
          ? new List<TemplateView>()
          : GetTemplates(osAndRuntime.Os, model.ConfigurationAction.Value, osAndRuntime.Runtime).Select(t => t.ToView(myIconHost)).ToList();
      }

      model.OsAndRuntime.Advise(lifetime, _ => PublishTemplates());
      model.ConfigurationAction.Advise(lifetime, _ => PublishTemplates());
      model.SelectedTemplate.View(lifetime, (templateLifetime, templateId) =>
      {
        if (templateId == null)
          return;
        var osAndRuntime = model.OsAndRuntime.Value ?? new OsAndRuntime(Os.Windows, JetBrains.Rider.Model.Runtime.Net);
        var action = model.ConfigurationAction.Value;
        var available = GetTemplates(osAndRuntime.Os, action, osAndRuntime.Runtime);
        var template = available.FirstOrDefault(t => t.Id == templateId) ?? AllTemplates().First(t => t.Id == templateId);
        var entry = Choose(template);
        var unavailableText = available.Any(t => t.Id == templateId) ? null : UIBuilder.GetConfigurationUnavailableText(action);
        model.ConfigurationEditor.Value = UIBuilder.BuildEditorBeControl(templateLifetime, template.Kind, entry, unavailableText, myIconHost);
      });
      lifetime.OnTermination(() => model.ConfigurationEditor.Value = null);
    }

    /// <summary>Makes the template's configuration the active one, with its defaults the first time.</summary>
    public ConfigurationEntry Choose(TemplateEntry template)
    {
      lock (myLock)
      {
        if (!myEntries.TryGetValue(template.Id, out var entry))
          myEntries[template.Id] = entry = new ConfigurationEntry(template.Name, DefaultConfiguration(template.Id));
        return myActive = entry;
      }
    }

    /// <summary>The active configuration; the default one while none is chosen.</summary>
    protected override ProfileConfiguration GetProfileConfiguration(ConfigurationSource source) =>
      Active?.Configuration ?? base.GetProfileConfiguration(source);

    private static IEnumerable<TemplateEntry> AllTemplates() =>
      new[] {Os.Windows, Os.Linux}.SelectMany(os => new[] {ProfilingAction.Run, ProfilingAction.Attach}.SelectMany(action =>
        new[] {JetBrains.Rider.Model.Runtime.Net, JetBrains.Rider.Model.Runtime.Mono, JetBrains.Rider.Model.Runtime.Unity}.SelectMany(runtime =>
          GetTemplates(os, action, runtime))));

    private static ProfileConfiguration DefaultConfiguration(string templateId)
    {
      return new ProfileConfiguration
      {
        HostParameters = new LocalHostParameters(),
        Info = DefaultInfo(templateId),
        Argument = new StandaloneArgument(),
        CoreOptions = new CoreOptions(),
      };
    }

    /// <summary>A timeline's info, or a performance profile's measuring CPU time (wall time on Linux, where that is all sampling offers).</summary>
    private static JetBrains.Profiler.Configuration.Info.IInfo DefaultInfo(string templateId)
    {
      if (templateId.EndsWith("Timeline"))
        return new TimelineInfo();
      return new PerformanceInfo {MeterKind = templateId.StartsWith("SamplingLinux") ? MeterKind.Preset__WallClockTime : MeterKind.Preset__CpuTime};
    }

    private static IconId IconOf(Node kind)
    {
      var name = kind.GetType().Name;
      if (name.EndsWith("Timeline")) return DotTraceCoreThemedIcons.Timeline.Id;
      if (name.StartsWith("Sampling")) return DotTraceCoreThemedIcons.Sampling.Id;
      return DotTraceCoreThemedIcons.Tracing.Id;
    }
  }
}
