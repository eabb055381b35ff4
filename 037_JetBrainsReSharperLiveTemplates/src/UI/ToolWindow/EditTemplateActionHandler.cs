/*
 * Menu action that opens the template editor on the single template selected in the explorer, with
 * the filter's bound settings store. Update enables it only when the current filter has a selected
 * template.
 */
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.Actions;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;
using JetBrains.ReSharper.LiveTemplates.Resources;
using JetBrains.ReSharper.LiveTemplates.UI.TemplateEditor;

namespace JetBrains.ReSharper.LiveTemplates.UI.ToolWindow
{
    [Action("LiveTemplates.EditTemplate", "Edit Template",
      Icon = typeof(LiveTemplatesThemedIcons.EditTemplate), Id = 2401)]
    public class EditTemplateActionHandler : IExecutableAction
    {
      public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
      {
        var filter = context.GetData(TemplatesFilterPanel.CurrentFilterDataConstant);
        return filter != null && filter.SelectedTemplate != null;
      }

      public void Execute(IDataContext context, DelegateExecute nextExecute)
      {
        var filter = context.GetData(TemplatesFilterPanel.CurrentFilterDataConstant);
        if (filter != null)
        {
          if (filter.SelectedTemplate != null)
          {
            // A drag still in progress in the panel is cancelled before the editor opens.
            var panel = context.GetData(TemplatesExplorerTabControl.TemplatesFilterPanelDataConstant);
            if (panel != null)
              panel.CancelDrag();

            TemplateEditorManager.Instance.EditTemplate(filter.SelectedTemplate, filter.BoundSettingsStore);
          }
        }
      }
    }
}
