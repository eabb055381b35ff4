using System;
using System.Collections.Generic;
using JetBrains.Application.Settings;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;

namespace JetBrains.ReSharper.LiveTemplates.UI.TemplateEditor
{
  /// <summary>
  /// Opens templates in editors, one editor a template: a new template is stored first, then opened. Opening a template
  /// that has an editor brings that editor to the front.
  /// </summary>
  public class TemplateEditorManager
  {
    public static TemplateEditorManager Instance { get; } = new TemplateEditorManager();

    private readonly Dictionary<Guid, TemplateEditorForm> myEditors = new Dictionary<Guid, TemplateEditorForm>();

    public void CreateTemplate(Template template, IContextBoundSettingsStore store)
    {
      StoredTemplatesProvider.Instance.SaveTemplate(template, store);
      EditTemplate(template, store);
    }

    public void EditTemplate(Template template, IContextBoundSettingsStore store)
    {
      if (myEditors.TryGetValue(template.UID, out var open))
      {
        open.Activate();
        return;
      }
      var editor = new TemplateEditorForm(template, store);
      myEditors[template.UID] = editor;
      editor.FormClosed += (sender, args) => myEditors.Remove(template.UID);
      editor.Show();
    }
  }
}
