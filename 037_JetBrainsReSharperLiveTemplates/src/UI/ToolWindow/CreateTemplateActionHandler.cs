/*
 * Menu action that opens the template editor on a new template for the explorer's current filter.
 * The template gets the default text for the filter's applicability, the filter's category tag if
 * there is one, and the default scopes of the filter's scope category provider.
 */
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.Actions;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Storages;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;
using JetBrains.ReSharper.LiveTemplates.Resources;
using JetBrains.ReSharper.LiveTemplates.UI.TemplateEditor;
using JetBrains.ReSharper.Resources.Shell;

namespace JetBrains.ReSharper.LiveTemplates.UI.ToolWindow
{
    [Action("LiveTemplates.CreateTemplate", "New Template", Id = 166,
      Icon = typeof(LiveTemplatesThemedIcons.AddLiveTemplate))]
    public class CreateTemplateActionHandler : IExecutableAction
    {
      /// <summary>
      /// Enabled only when the explorer panel, a current filter and its scope category provider are
      /// all present, so Execute has scopes to build.
      /// </summary>
      public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
      {
        var panel = context.GetData(TemplatesExplorerTabControl.TemplatesFilterPanelDataConstant);
        if (panel == null) return false;

        var filter = context.GetData(TemplatesFilterPanel.CurrentFilterDataConstant);
        if (filter == null) return false;

        if (filter.ScopeCategoryUIProvider == null) return false;

        return true;
      }

      public void Execute(IDataContext context, DelegateExecute nextExecute)
      {
        var filter = context.GetData(TemplatesFilterPanel.CurrentFilterDataConstant);
        if (filter == null) return;
        if (filter.ScopeCategoryUIProvider == null) return;

        // Name and description start empty; the body is the default text from the storage
        // descriptor for the filter's applicability, which is also the template's only
        // applicability.
        var template = new Template("", "",
          Shell.Instance.GetComponent<StoragesLegacyHacks>().GetDescriptor(filter.Applicability).DefaultTemplateText,
          true, true, false, new[] { filter.Applicability });
        if (!string.IsNullOrEmpty(filter.Tag)) template.Categories.Add(filter.Tag);
        if (filter.ScopeCategoryUIProvider != null)
          template.SetScopePoints(filter.ScopeCategoryUIProvider.BuildDefaultScopes());
        // Nothing is stored here; the template and the filter's bound store are passed to the
        // editor.
        TemplateEditorManager.Instance.CreateTemplate(template, filter.BoundSettingsStore);
      }
    }
}
