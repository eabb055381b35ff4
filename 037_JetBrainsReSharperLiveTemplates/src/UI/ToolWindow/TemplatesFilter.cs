using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.Settings;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;

namespace JetBrains.ReSharper.LiveTemplates.UI.ToolWindow
{
  /// <summary>
  /// What a <see cref="TemplatesFilterPanel"/> shows and has selected at one moment: the scope category and category
  /// (tag) chosen, the templates and quick list items selected, and the store the explorer's actions work on.
  /// </summary>
  public class TemplatesFilter
  {
    public TemplatesFilter(TemplateApplicability applicability, IScopeCategoryUIProvider scopeCategoryUIProvider, string tag,
      ICollection<Template> selectedTemplates, ICollection<Guid> selectedQuickItems, IContextBoundSettingsStore boundSettingsStore)
    {
      Applicability = applicability;
      ScopeCategoryUIProvider = scopeCategoryUIProvider;
      Tag = tag;
      SelectedTemplates = selectedTemplates;
      SelectedQuickItems = selectedQuickItems;
      BoundSettingsStore = boundSettingsStore;
    }

    public TemplateApplicability Applicability { get; }

    /// <summary>The scope category chosen; null when the panel shows every category.</summary>
    public IScopeCategoryUIProvider ScopeCategoryUIProvider { get; }

    /// <summary>The category (tag) chosen; null when none is.</summary>
    public string Tag { get; }

    public ICollection<Template> SelectedTemplates { get; }

    /// <summary>The single selected template; null when none or several are selected.</summary>
    public Template SelectedTemplate => SelectedTemplates.Count == 1 ? SelectedTemplates.First() : null;

    /// <summary>The ids of the templates selected on the quick list.</summary>
    public ICollection<Guid> SelectedQuickItems { get; }

    public IContextBoundSettingsStore BoundSettingsStore { get; }
  }
}
