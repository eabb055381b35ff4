/*
 * Serves the live-templates feature's dialogs: each method builds a modal dialog, parents it to
 * the main window's active window, and returns the user's choice, or null or false when the dialog
 * is not confirmed. Dialogs that own resources are disposed by using blocks or by tying them to a
 * DataFlow lifetime that ends when the call returns. The Razor provider at the end supplies the
 * scope-options panel, RazorScopeConfig, for Razor-file scope points.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Settings;
using JetBrains.Application.StdApplicationUI;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.Tooltips;
using JetBrains.DataFlow;
using JetBrains.Interop.WinApi;
using JetBrains.ProjectModel;
using JetBrains.Psi.Features.UIInteractive.Core.LiveTemplates.Scope;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Context;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.FileTemplates;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Macros;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Support;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;
using JetBrains.ReSharper.Feature.Services.Navigation.Goto.ProvidersAPI;
using JetBrains.ReSharper.Feature.Services.UI.CompletionPicker;
using JetBrains.ReSharper.LiveTemplates.Razor;
using JetBrains.ReSharper.LiveTemplates.TemplateBuilder;
using JetBrains.ReSharper.LiveTemplates.UI.MacroChooser;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.PopupLayout;
using JetBrains.UI.StdApplicationUI;
using JetBrains.Util;
using JetBrains.Util.Special;
using Action = System.Action;
using MessageBox = JetBrains.Util.MessageBox;

namespace JetBrains.ReSharper.LiveTemplates.UI
{
  [ShellComponent]
  public class LiveTemplatesUIHelper : ILiveTemplatesUIHelper
  {
    /// <summary>
    /// Source of the main window that the dialogs here are parented to.
    /// </summary>
    private readonly IUIApplication myEnvironment;

    public LiveTemplatesUIHelper(IUIApplication environment)
    {
      myEnvironment = environment;
    }

    [CanBeNull]
    public ICollection<ITemplateScopePoint> SelectScopePoints(ScopeFilter scopeFilter, IEnumerable<ITemplateScopePoint> scopePoints)
    {
      var dlg = new ScopeSelectorDialog(scopeFilter,
          myEnvironment.MainWindow.GetActiveWindow());
      dlg.SelectPoints(scopePoints);
      // ShowDialog returns a nullable bool, so both false and null count as cancel and give null
      // rather than an empty collection.
      return dlg.ShowDialog() == true ? dlg.GetSelectedPoints().ToArray() : null;
    }

    public bool ChooseNewMacro(Lifetime chooseLifetime, ICollection<ITemplateScopePoint> templateScopePoints, IMacroDefinition prevMacro, out IMacroDefinition selectedMacro)
    {
      // Assigned up front because the out parameter must also be set on the cancel path, where
      // false is returned.
      selectedMacro = null;
      var parentWindow = myEnvironment.MainWindow.GetActiveWindow();
      var dlg = new MacroChooserDialog(chooseLifetime, templateScopePoints, MacroManager.Instance, prevMacro, parentWindow);
      if (dlg.ShowDialog() != true)
        return false;
      selectedMacro = dlg.SelectedMacro;
      return true;
    }

    public unsafe Template ChooseTemplate(IContextBoundSettingsStore boundStore,
      IEnumerable<QuickListSupport> instanceQuickListSupports,
      TemplateApplicability templateApplicability,
      Action<Template> onSelect)
    {
      User32Dll.SetFocus(null);

      // The form is disposed on every path; onSelect runs only on OK and before the chosen
      // template is returned, otherwise null is returned.
      using (TemplateChooserDialog form = new TemplateChooserDialog(
        instanceQuickListSupports, null, boundStore, templateApplicability, null))
      {
        if (form.ShowDialog(myEnvironment.MainWindow.TryGetActiveWindow()) == DialogResult.OK)
        {
          Template template = form.Template;
          onSelect(template);
          return template;
        }
      }

      return null;
    }

    public unsafe Template ChooseTemplate(
      IEnumerable<QuickListSupport> instanceQuickListSupports,
      IEnumerable<ITemplateScopePoint> enumerateRealScopePoints,
      Func<Lifetime, DataContexts, IDataContext> dataContext,
      TemplateApplicability templateApplicability,
      Action<Template> onSelect)
    {
      Template template = null;
      User32Dll.SetFocus(null);
      // The lifetime la ends when the lambda returns, after the form's own disposal; template is
      // captured by the closure and stays null unless the user confirms.
      DataFlow.Lifetimes.Using(la =>
      {
        using (TemplateChooserDialog form = new TemplateChooserDialog(
          la, instanceQuickListSupports, enumerateRealScopePoints, dataContext, templateApplicability))
        {
          if (form.ShowDialog(myEnvironment.MainWindow.TryGetActiveWindow()) == DialogResult.OK)
          {
            template = form.Template;
            onSelect(template);
          }
        }
      });
      return template;
    }

    public ConstantMacroParameter GetMacroParameterWithSolution(ConstantMacroParameter constantMacroParameter, ISolution solution, IShellLocks locks, [CanBeNull] IMainWindow mainWindow, IMainWindowPopupWindowContext mainWindowPopupWindowContext, IMainWindowPopupWindowContext windowPopupWindowContext, IWindowsHookManager windowsHookManager, IUIApplication uiApplication, ITooltipManager tooltipManager)
    {
      // Lifetimes.Using hands back the lambda's result, so the method returns null on cancel and a
      // new parameter holding the typed text on OK.
      return DataFlow.Lifetimes.Using(
        lifetime =>
        {
          var dlg = new CompletionPickerPopupDialog(
            uiApplication, tooltipManager, windowsHookManager, windowPopupWindowContext, Shell.Instance.GetComponent<PopupWindowManager>(), solution);

          // Ties the dialog's disposal to the end of the lifetime, which covers both return paths
          // below.
          lifetime.AddDispose(dlg);

          // The type chooser searches the solution and its libraries and shares the dialog's
          // lifetime.
          dlg.Settings.Value = TypeChooser.CreateSettings(lifetime, solution, LibrariesFlag.SolutionAndLibraries, UnknownLanguage.Instance, locks, mainWindowPopupWindowContext);
          // Prefills the text with the existing value so editing starts from it; with null the
          // text is left as the dialog set it.
          if (constantMacroParameter != null) dlg.TypeChooserText.Value = constantMacroParameter.Value;

          if (dlg.ShowDialog(mainWindow.TryGetActiveWindow()) != DialogResult.OK) return null;
          return new ConstantMacroParameter(dlg.TypeChooserText.Value);
        });
    }

    public string GetMasterpageEntityName(Template template, TemplateAcceptanceContext acceptanceContext)
    {
      string entityName;

      using (EnterNameForm nameForm = new EnterNameForm(template, acceptanceContext.ProjectFolder))
      {
        // Re-shows the form while the user confirms a name holding an invalid file-name character:
        // for example, "a/b" contains '/' and triggers the error, then the form opens again.
        // Cancel leaves the loop, and whatever name the form holds is still returned.
        while (nameForm.ShowDialog(myEnvironment.MainWindow.TryGetActiveWindow()) == DialogResult.OK &&
               nameForm.EntityName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
        {
          MessageBox.ShowError(string.Format("File name '{0}' is invalid. Please try another name.", nameForm.EntityName), "Invalid File Name");
        }

        entityName = nameForm.EntityName;
      }

      return entityName;
    }

    public bool SetupTemplateBuildingData(TemplateBuildingData templateBuildingData)
    {
      // True only when the fields dialog is confirmed with OK; the form is disposed either way.
      using (FieldsSelectionDialog form = new FieldsSelectionDialog(templateBuildingData, myEnvironment))
        return form.ShowDialog(myEnvironment.MainWindow.TryGetActiveWindow()) == DialogResult.OK;
    }
  }
}

namespace JetBrains.ReSharper.LiveTemplates.UI.Razor
{
  [ScopeCategoryUIProvider(Priority = 28)]
  public class RazorScopeCategoryUIProvider : RazorScopeCategoryUIProviderBase
  {
    public override IScopeOptionsUIBase CreateUI(ITemplateScopePoint point)
    {
      // Returns null for any point that is not an InRazorFile; otherwise the panel is built around
      // that point.
      var razorPoint = point as InRazorFile;

      return razorPoint == null
        ? null
        : new RazorScopeConfig(razorPoint);
    }
  }
}
