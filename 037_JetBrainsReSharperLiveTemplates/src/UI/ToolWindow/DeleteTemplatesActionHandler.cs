/*
 * Menu action that deletes the selected templates or removes selected items from the current quick
 * list after a yes/no confirmation. With nothing selected, Update and Execute pass the request on
 * to the next handler. Each template also goes through the provider's own delete confirmation, and
 * quick list items are removed by UID from the quick list reloaded from the bound store, which is
 * then saved.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.Icons.CommonThemedIcons;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.QuickLists;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings;
using JetBrains.Util;

namespace JetBrains.ReSharper.LiveTemplates.UI.ToolWindow
{
    [Action("LiveTemplates.Delete", "Delete", Id = 168,
      Icon = typeof(CommonThemedIcons.Delete))]
    public class DeleteTemplatesActionHandler : IExecutableAction
    {
      private readonly StoredTemplatesProvider myStoredTemplatesProvider;

      public DeleteTemplatesActionHandler()
      {
        myStoredTemplatesProvider = StoredTemplatesProvider.Instance;
      }

      public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
      {
        var filter = context.GetData(TemplatesFilterPanel.CurrentFilterDataConstant);
        if (filter != null)
        {
          if (filter.SelectedTemplates.Count > 0
            || filter.SelectedQuickItems.Count > 0)
            return true;
        }
        return nextUpdate();
      }

      /// <summary>
      /// Builds the count phrase for the prompt: (1, "template", "templates") gives "1 template",
      /// (3, ...) gives "3 templates", and zero also takes the plural.
      /// </summary>
      private static string CreatePluralForm(int cnt, string singular, string plural)
      {
        return string.Format(
            "{0} {1}", cnt, cnt == 1 ? singular : plural);
      }

      public void Execute(IDataContext context, DelegateExecute nextExecute)
      {
        var filter = context.GetData(TemplatesFilterPanel.CurrentFilterDataConstant);
        if (filter == null) return;

        var templates = filter.SelectedTemplates;
        var quickItems = filter.SelectedQuickItems;
        if (templates.Count > 0 || quickItems.Count > 0)
        {
          // The prompt counts templates when any are selected and uses the quick item count only
          // when none are.
          if (MessageBox.ShowYesNo(string.Format(
              "Are you sure you want to delete {0}?",
              templates.Count > 0
                  ? CreatePluralForm(templates.Count, "template", "templates")
                  : CreatePluralForm(quickItems.Count, "quicklist item", "quicklist items")), "Delete Confirmation"))
          {
            var boundStore = filter.BoundSettingsStore;

            // Each template is deleted only if the provider confirms it; declined ones stay while
            // the rest are still deleted.
            foreach (var template in templates.Where(template => myStoredTemplatesProvider.ConfirmTemplateDelete(template)))
              myStoredTemplatesProvider.DeleteTemplate(template, boundStore);

            if (quickItems.Count > 0)
            {
              // Loaded from the store by the scope category's quick list UID, so removals apply to
              // the stored list.
              var quickList = myStoredTemplatesProvider.LoadQuickList(boundStore, filter.ScopeCategoryUIProvider.MainPoint.QuickListUID);
              // Matches are collected first and removed in one call afterwards, so
              // TemplateReferences is not changed while the lazy Where queries are reading it.
              var templatesToDelete = new List<TemplateReference>();
              if (quickList != null)
              {
                foreach (var quickItem in quickItems)
                {
                  // Every reference with the selected UID is taken, so repeated references to one
                  // template are all removed.
                  var referencesToDelete = quickList.TemplateReferences.Where(
                      reference => reference.UID.Equals(quickItem));
                  templatesToDelete.AddRange(referencesToDelete);

                }
                quickList.TemplateReferences.RemoveRange(templatesToDelete);
                quickList.SaveToStore(boundStore);
              }
            }
          }
        }
        else
          nextExecute();
      }
    }
}
