/*
 * Menu action that tags the templates selected in the explorer with a category name typed into a
 * prompt. Update enables it only when the current filter has at least one selected template, and
 * Execute asks for the name, then hands the selected UIDs and that name to the filter panel.
 */
using System.Linq;
using JetBrains.Application.UI.Components;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.DataContext;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.Validation;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;
using JetBrains.ReSharper.LiveTemplates.Resources;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.Controls.Dialogs;
using JetBrains.UI.StdApplicationUI;
using JetBrains.Util;

namespace JetBrains.ReSharper.LiveTemplates.UI.ToolWindow
{
  [ZoneMarker(typeof(IUIInteractiveZone))]
  [Action("LiveTemplates.CreateCategory", "New Category…", Id = 170,
    Icon = typeof(LiveTemplatesThemedIcons.NewFolderLiveTemplate))]
  public class CreateCategoryActionHandler : IExecutableAction
  {
    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      var filter = context.GetData(TemplatesFilterPanel.CurrentFilterDataConstant);
      return filter != null && filter.SelectedTemplates.Count > 0;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var filter = context.GetData(TemplatesFilterPanel.CurrentFilterDataConstant);
      if (filter == null || filter.SelectedTemplates.Count == 0) return;

      // The panel comes from a separate data constant and is asserted, since the tagging cannot be
      // done without it.
      var panel = context.GetData(TemplatesExplorerTabControl.TemplatesFilterPanelDataConstant);
      Assertion.Assert(panel != null, "panel != null");

      // The prompt is owned by the active window found from the main window.
      var owner = IMainWindowEx.TryGetActiveWindow(
        Shell.Instance.GetComponent<IUIApplication>().MainWindow);

      using (PromptWinForm dlg = new PromptWinForm(owner, "Create Category", "Category name:", "New Category",
                                                   arg =>
                                                     {
                                                       // A returned message marks the input invalid and
                                                       // null accepts it, so only an empty name is refused;
                                                       // a name of spaces passes.
                                                       if (arg.Length == 0)
                                                         return "Category name can not be empty";
                                                       return null;
                                                     },
                                                   context.GetComponent<IWindowsHookManager>(),
                                                   context.GetComponent<FormValidators>(),
                                                   context.GetComponent<IUIApplication>()))
      {
        // Cancel leaves the selected templates untouched.
        if (dlg.ShowDialog(owner) == System.Windows.Forms.DialogResult.OK)
        {
          // Ape that we have dragged selection to the new category
          panel.TagUids(filter.SelectedTemplates.Select(template => template.UID), dlg.Value);
        }
      }
    }
  }
}
