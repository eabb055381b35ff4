// Stand-in for the IDE's live templates
// (JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings.StoredTemplatesProvider): the templates and quick lists
// stored in a settings store: adding, saving, deleting and loading them, with a signal raised when the templates change.
// Plain: kept in memory for each store; a quick list exists once saved.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Application.Settings;
using JetBrains.DataFlow;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.QuickLists;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;

namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings
{
  public class StoredTemplatesProvider
  {
    public static StoredTemplatesProvider Instance { get; } = new StoredTemplatesProvider();

    private readonly ConditionalWeakTable<IContextBoundSettingsStore, Content> myContents = new ConditionalWeakTable<IContextBoundSettingsStore, Content>();

    private sealed class Content
    {
      public readonly List<Template> Templates = new List<Template>();
      public readonly Dictionary<string, QuickList> QuickLists = new Dictionary<string, QuickList>();
    }

    /// <summary>Raised when a store's templates change: a template is added, saved again or deleted.</summary>
    public ISimpleSignal TemplatesChanged { get; } = new SimpleSignal("StoredTemplatesProvider.TemplatesChanged");

    private Content Of(IContextBoundSettingsStore store) => myContents.GetValue(store, _ => new Content());

    /// <summary>The templates of the kind in the store, in the order they were added.</summary>
    public IList<Template> EnumerateTemplates(IContextBoundSettingsStore store, TemplateApplicability applicability)
    {
      lock (myContents) return Of(store).Templates.Where(template => template.Applicability.Contains(applicability)).ToList();
    }

    public Template GetTemplate(IContextBoundSettingsStore store, Guid uid)
    {
      lock (myContents) return Of(store).Templates.FirstOrDefault(template => template.UID == uid);
    }

    /// <summary>Adds the template, or saves it again when the store has it.</summary>
    public void SaveTemplate(Template template, IContextBoundSettingsStore store)
    {
      lock (myContents)
      {
        var templates = Of(store).Templates;
        var index = templates.FindIndex(t => t.UID == template.UID);
        if (index < 0) templates.Add(template);
        else templates[index] = template;
      }
      TemplatesChanged.Fire();
    }

    /// <summary>Whether the user agrees to delete the template. Plain: every stored template may be deleted.</summary>
    public bool ConfirmTemplateDelete(Template template) => true;

    public void DeleteTemplate(Template template, IContextBoundSettingsStore store)
    {
      lock (myContents) Of(store).Templates.RemoveAll(t => t.UID == template.UID);
      TemplatesChanged.Fire();
    }

    /// <summary>A copy of the quick list saved under the id; null when none is.</summary>
    public QuickListEx LoadQuickList(IContextBoundSettingsStore store, string quickListUid)
    {
      lock (myContents)
      {
        if (quickListUid == null || !Of(store).QuickLists.TryGetValue(quickListUid, out var stored)) return null;
        var copy = new QuickList(stored.UID);
        copy.TemplateReferences.AddRange(stored.TemplateReferences);
        return new QuickListEx(copy);
      }
    }

    public void SaveQuickList(QuickList quickList, IContextBoundSettingsStore store)
    {
      var copy = new QuickList(quickList.UID);
      copy.TemplateReferences.AddRange(quickList.TemplateReferences);
      lock (myContents) Of(store).QuickLists[quickList.UID] = copy;
    }
  }
}
