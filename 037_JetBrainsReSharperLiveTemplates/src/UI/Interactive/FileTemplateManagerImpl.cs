/*
 * Supplies the interactive steps of file template creation as a shell component: a name prompt and
 * a template chooser, both shown as modal WinForms dialogs owned by the active main window. Nearly
 * all constructor dependencies are forwarded unchanged to FileTemplatesManagerBase. Only the UI
 * application is kept, and only to find that owner window. Both overrides return null when the
 * user cancels, leaving the caller to handle that result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls.GotoByName;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.DataFlow;
using JetBrains.DocumentManagers.Transactions;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.FileTemplates;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.LiveTemplates;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Support;
using JetBrains.ReSharper.LiveTemplates.FileTemplates;
using JetBrains.Application.Settings;
using JetBrains.Application.changes;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;
using JetBrains.Annotations;
using JetBrains.Interop.WinApi;
using JetBrains.UI.StdApplicationUI;
using JetBrains.Util;

namespace JetBrains.ReSharper.LiveTemplates.UI.Interactive
{
    [ShellComponent]
    public class FileTemplateManagerImpl : FileTemplatesManagerBase
    {
        /// <summary>
        /// Used only to locate the dialog owner through its main window.
        /// </summary>
        private readonly IUIApplication myApplication;

        public FileTemplateManagerImpl([NotNull] Lifetime lifetime,
            [NotNull] IActionManager actionManager,
            [NotNull] TemplateScopeManager scopeManager,
            [NotNull] IUIApplication application,
            [NotNull] LiveTemplatesManager liveTemplatesManager,
            [NotNull] IViewable<IScopeCategoryUIProvider> scopeCategoryUIProviders,
            [NotNull] IEnumerable<IFileTemplatesSupport> fileTemplateSupporters,
            [NotNull] ISettingsStore settingsStore,
            [NotNull] StoredTemplatesProvider storedTemplatesProvider,
            [NotNull] ChangeManager changeManager,
            [NotNull] IEnumerable<ISectionFilenameSelector> fileNameSelectors,
            [NotNull] BulbMenuComponent bulbMenuComponent,
            [NotNull] IMainWindowPopupWindowContext mainWindowPopupWindowContext)
            : base(lifetime, actionManager, scopeManager, liveTemplatesManager, scopeCategoryUIProviders,
                fileTemplateSupporters,
                settingsStore, storedTemplatesProvider, changeManager, fileNameSelectors, bulbMenuComponent,
                mainWindowPopupWindowContext)
        {
            myApplication = application;
        }

        /// <summary>
        /// Loops until the user either cancels, which gives null, or enters a name that contains
        /// none of the characters from Path.GetInvalidFileNameChars. Each rejected name shows an
        /// error and the same form is shown again. Example: on Windows, 'a:b' contains ':' and is
        /// rejected, while 'a.b' is returned.
        /// </summary>
        protected override string GetFileName(Template template, ProjectFolderWithLocation targetFolder)
        {
            // The using block disposes the form on every exit, including the early null return.
            using (var frm = new EnterNameForm(template, targetFolder.Folder))
            {
                do
                {
                    if (frm.ShowDialog(IMainWindowEx.TryGetActiveWindow(myApplication.MainWindow))
                        != DialogResult.OK) return null;
                    if (frm.EntityName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                        break;
                    JetBrains.Util.MessageBox.ShowError(
                        string.Format("File name '{0}' is invalid. Please try another name.", frm.EntityName),
                        "Invalid File Name");
                } while (true);
                return frm.EntityName;
            }
        }

        /// <summary>
        /// Returns the template picked in the chooser, or null if the dialog ends with anything but
        /// OK. The chooser gets the given scope points and the base class's QuickListSupports, and
        /// filters for TEMPLATE_GENERATION applicability.
        /// </summary>
        protected override unsafe Template GetTemplate(List<ITemplateScopePoint> realScopePoints,
                                                       Func<Lifetime, DataContexts, IDataContext> dataContext)
        {
            Template template = null;
            // Native keyboard focus is cleared before the modal chooser opens.
            User32Dll.SetFocus(null);
            // The lifetime l exists only for the lambda, so whatever the chooser binds to it ends
            // once the dialog is closed and disposed. The result leaves through the captured
            // template variable.
            DataFlow.Lifetimes.Using(l =>
                            {
                                using (var chooserForm = new TemplateChooserDialog(
                                    l, QuickListSupports, realScopePoints, dataContext, TemplateApplicability.TEMPLATE_GENERATION))
                                {
                                    if (chooserForm.ShowDialog(IMainWindowEx.TryGetActiveWindow(myApplication.MainWindow)) ==
                                        DialogResult.OK)
                                        template = chooserForm.Template;
                                }
                            }
              );
            return template;
        }
    }
}
