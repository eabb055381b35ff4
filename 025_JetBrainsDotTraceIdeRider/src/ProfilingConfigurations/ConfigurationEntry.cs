using JetBrains.Collections.Viewable;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Configurations;
using JetBrains.UI.Icons;

namespace JetBrains.DotTrace.Ide.Rider.ProfilingConfigurations
{
  /// <summary>A kind of profiling the user can configure: a node of the option tree under a runtime.</summary>
  public sealed class TemplateEntry
  {
    public TemplateEntry(string id, string name, IconId iconId, Node kind)
    {
      Id = id;
      Name = name;
      IconId = iconId;
      Kind = kind;
    }

    public string Id { get; }
    public string Name { get; }
    public IconId IconId { get; }

    /// <summary>The option tree's node of the kind; the editor walks it.</summary>
    public Node Kind { get; }
  }

  /// <summary>A profiling configuration the user named and edits, of a template's kind.</summary>
  public sealed class ConfigurationEntry
  {
    public ConfigurationEntry(string name, ProfileConfiguration configuration)
    {
      Name = new ViewableProperty<string>(name);
      Configuration = configuration;
    }

    public IViewableProperty<string> Name { get; }
    public ProfileConfiguration Configuration { get; }
  }
}
