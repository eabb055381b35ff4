/*
 * Lets the user pick a surround-with template in a modal WinForms chooser dialog, returning the
 * chosen template, or null when the dialog ends with anything but OK. The dialog is created inside
 * a short-lived lifetime, is owned by the active main window, and receives the text control's data
 * context for judging template applicability.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using JetBrains.Application;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Components;
using JetBrains.DataFlow;
using JetBrains.DocumentModel;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Support;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;
using JetBrains.ReSharper.Feature.Services.Psi;
using JetBrains.ReSharper.LiveTemplates.FileTemplates;
using JetBrains.ReSharper.LiveTemplates.Surround;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.ReSharper.Feature.Services.Formatter;
using JetBrains.ReSharper.Psi;
using JetBrains.Annotations;
using JetBrains.TextControl;
using JetBrains.TextControl.DataContext;
using JetBrains.Util.Collections;
using JetBrains.Interop.WinApi;
using JetBrains.UI.StdApplicationUI;
using JetBrains.Util;

namespace JetBrains.ReSharper.LiveTemplates.UI
{
  /// <summary>
  /// Registered as a shell component that belongs to the interactive UI zone.
  /// </summary>
  [ShellComponent, ZoneMarker(typeof(IUIInteractiveZone))]
  public class WinFormsSurroundChooseTemplateByDialogProvider : ISurroundChooseTemplateByDialogProvider
    {
        public unsafe Template ChooseTemplateByDialog(ITextControl textControl, List<ITemplateScopePoint> realScopePoints)
        {
            // Native keyboard focus is cleared before the dialog takes over input.
            User32Dll.SetFocus(null);
            Template template = null;
            DataFlow.Lifetimes.Using(
                l =>
                {
                    // Unlike file template creation, no quick lists are passed, and templates are
                    // filtered for SURROUND_WITH applicability instead of template generation.
                    using (var chooserForm = new TemplateChooserDialog(l, EnumerableCollection<QuickListSupport>.Empty, realScopePoints, textControl.ToDataContext(), TemplateApplicability.SURROUND_WITH))
                    {
                        // The shell's IUIApplication is resolved at call time rather than
                        // injected, and is used to find the owner window.
                        if (chooserForm.ShowDialog(
                            IMainWindowEx.TryGetActiveWindow(Shell.Instance.GetComponent<IUIApplication>().MainWindow)) ==
                            DialogResult.OK)
                            template = chooserForm.Template;
                    }
                });
            return template;
        }
    }
}
