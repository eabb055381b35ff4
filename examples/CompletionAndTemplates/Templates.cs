/*
 * Drives the live templates UI without a person. It registers shell services and a JavaScript
 * scope category, stores two live and two file templates, and sets up each dialog's answer through
 * User before calling the UI helper. The helper then chooses a template, keeps the fields of a
 * template made from a selection, and creates a file from a template. Explore then puts the
 * templates filter panel on a form and runs create, edit and delete actions against data contexts
 * built from that panel. Message boxes are answered by a handler installed at the start of Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Application.BuildScript.Application;
using JetBrains.Application.changes;
using JetBrains.Application.DataContext;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Settings;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Controls.GotoByName;
using JetBrains.Application.UI.Help;
using JetBrains.Application.UI.Validation;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Builder;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Context;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.FileTemplates;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.LiveTemplates;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Storages;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Support;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;
using JetBrains.ReSharper.LiveTemplates.JavaScript.LiveTemplates;
using JetBrains.ReSharper.LiveTemplates.TemplateBuilder;
using JetBrains.ReSharper.LiveTemplates.UI;
using JetBrains.ReSharper.LiveTemplates.UI.Interactive;
using JetBrains.ReSharper.LiveTemplates.UI.JavaScript;
using JetBrains.ReSharper.LiveTemplates.UI.TemplateEditor;
using JetBrains.ReSharper.LiveTemplates.UI.ToolWindow;
using JetBrains.ReSharper.Psi.JavaScript.Util;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.Controls.Dialogs;
using JetBrains.Util;
using MessageBox = JetBrains.Util.MessageBox;

namespace CompletionAndTemplates
{
  /// <summary>
  /// The IDE's part around 037's templates UI: a settings store with JavaScript templates of its own, the JavaScript
  /// scope category, a file templates support; the user's answers to the dialogs are given here.
  /// </summary>
  public static class Templates
  {
    public static void Run(Lifetime lifetime, UIApplication application, string folder)
    {
      // Register runs first, so the shell holds the settings, branding, help, storage helpers and
      // category collection before any templates UI is made.
      var javaScript = Register(application);
      // Every message box is printed and answered at once, with Yes when it asks yes or no and OK
      // for any other buttons, so no box waits for input.
      MessageBox.Handler = (text, caption, buttons) =>
      {
        Console.WriteLine("  Message \"" + caption + "\": " + text);
        return buttons == MessageBoxButtons.YesNo ? DialogResult.Yes : DialogResult.OK;
      };

      // A transient application-wide binding; all four templates are saved to it, and the chooser
      // and Explore read from this same store.
      var store = application.Settings.BindToContextTransient(ContextRange.ApplicationWide);
      // Names between dollar signs are template fields, so $i$, used three times, is one field;
      // $END$ marks where editing ends.
      Add(store, javaScript, TemplateApplicability.Live, "for", "Iterate an array", "for (var $i$ = 0; $i$ < $arr$.length; $i$++) {\n  $END$\n}");
      Add(store, javaScript, TemplateApplicability.Live, "log", "Log a value", "console.log($value$);$END$");
      // File templates go into the same store; "Class" is the one the new-file chooser selects
      // below.
      Add(store, javaScript, TemplateApplicability.File, "Class", "JavaScript class", "class $NAME$ {\n  $END$\n}\n");
      Add(store, javaScript, TemplateApplicability.File, "Module", "JavaScript module", "export default {};\n");
      // The scope points of the caret, passed later to CreateFileFromTemplate.
      var realPoints = RealPoints();

      // The template chooser: the user picks "log".
      var helper = new LiveTemplatesUIHelper(application);
      // The answer is in place before ChooseTemplate opens the dialog, because the call returns
      // the chosen template only after the dialog has closed.
      User.Will<TemplateChooserDialog>(form =>
      {
        User.SelectRow(User.Find<ListView>(form, "Templates"), "log");
        User.Click(form, "myOKButton");
      });
      // No quick-list entries are given, only live templates are offered, and the callback does
      // nothing; the ?. keeps the print working when nothing is chosen.
      var chosen = helper.ChooseTemplate(store, new QuickListSupport[0], TemplateApplicability.Live, template => { });
      Console.WriteLine("Template chosen: " + chosen + " = " + chosen?.Text);

      // The fields of a template made from the selection "console.log(total + 1);": the user drops the field "step".
      var selection = "console.log(total + 1);";
      // Each field names the text it replaces in the selection. In "console.log(total + 1);" the
      // range 12–17 is "total" and 20–21 is "1", so keeping both fields would give
      // console.log($value$ + $step$);.
      var result = new TemplateBuilderResult(new Template("", "From selection", selection, true, true, false, new[] { TemplateApplicability.Live }),
        new[]
        {
          new TemplateBuilderField("value", new[] { new ReplaceTextChange(new TextRange(12, 17), "$value$") }),
          new TemplateBuilderField("step", new[] { new ReplaceTextChange(new TextRange(20, 21), "$step$") })
        },
        new[] { new Context("JavaScript statement") });
      // The dialog works on this data, and whatever it leaves is read back afterwards from
      // result.Template.
      var data = new TemplateBuildingData(result);
      User.Will<FieldsSelectionDialog>(form =>
      {
        // Index 1 is the second entry of the checked list. The preview text is printed before OK
        // is pressed.
        User.FindOfType<CheckedListBox>(form).SetItemChecked(1, false);
        Console.WriteLine("  Preview: " + User.Find<TextBox>(form, "TemplateText").Text);
        User.Click(form, "myOKButton");
      });
      // True when the dialog was accepted. The template's text and context are printed either way,
      // with "everywhere" when the template has no context.
      var accepted = helper.SetupTemplateBuildingData(data);
      Console.WriteLine("Fields dialog " + (accepted ? "accepted" : "cancelled") + ": " + result.Template.Text + " (context: " +
        (result.Template.Context?.Description ?? "everywhere") + ")");

      // A new file from a template: the user picks "Class" and names the file, first with a name no file can have.
      var files = CreateFileTemplates(lifetime, application, javaScript);
      // The name form's answer is set up inside the chooser's answer, and the second name form's
      // answer inside the first one's. Each answer is therefore in place only after the dialog
      // before it has been answered.
      User.Will<TemplateChooserDialog>(form =>
      {
        User.SelectRow(User.Find<ListView>(form, "Templates"), "Class");
        User.Click(form, "myOKButton");
        User.Will<EnterNameForm>(nameForm =>
        {
          nameForm.EntityName = "Wid/get.js";
          User.Click(nameForm, "OK");
          User.Will<EnterNameForm>(again =>
          {
            again.EntityName = "Widget.js";
            User.Click(again, "OK");
          });
        });
      });
      // The file goes into a solution folder "src" located at the folder passed to Run. The data
      // context is made with no extra rules.
      var file = files.CreateFileFromTemplate(new ProjectFolderWithLocation(new SolutionFolder("src"), FileSystemPath.Parse(folder)), realPoints,
        (l, contexts) => contexts.CreateWithDataRules(l, new IDataRule[0]));
      // Null means no file was made. Otherwise the file is read back from disk, with its newlines
      // shown as \n so it prints on one line.
      Console.WriteLine("New file: " + (file == null ? "(cancelled)" : file.Name + " = " + File.ReadAllText(file.FullPath).Replace("\n", "\\n")));

      // Explore comes last and uses the same store, so it works on the four templates added above.
      Explore(lifetime, application, store, javaScript);
    }

    /// <summary>The templates explorer's actions on a panel of the live templates.</summary>
    private static void Explore(Lifetime lifetime, UIApplication application, IContextBoundSettingsStore store, IScopeCategoryUIProvider javaScript)
    {
      // The panel lists the live templates of the store from Run. It is docked into a form that is
      // shown before its tree and list are looked up by name.
      var panel = new TemplatesFilterPanel(lifetime, new TemplatesExplorerParams { Applicability = TemplateApplicability.Live, InitialStore = store });
      using (var form = new Form { Text = "Templates explorer", Width = 480, Height = 300 })
      {
        panel.Dock = DockStyle.Fill;
        form.Controls.Add(panel);
        form.Show();
        var categories = User.Find<TreeView>(panel, "Categories");
        var list = User.Find<ListView>(panel, "Templates");
        // The action manager gets a resolver that supplies the windows hook manager, the form
        // validators and the application by type, and null for every other type.
        var actionManager = new ActionManager(type => type == typeof(IWindowsHookManager) ? new WindowsHookManager()
          : type == typeof(FormValidators) ? new FormValidators() : type == typeof(IUIApplication) ? (object) application : null);
        // A local function, so every action gets a new data context. The CurrentFilter rule is a
        // lambda, so it supplies the panel's filter when asked rather than a value fixed here.
        IDataContext Context() => actionManager.DataContexts.CreateWithDataRules(lifetime, DataRules
          .AddRule("TemplatesFilterPanel", TemplatesExplorerTabControl.TemplatesFilterPanelDataConstant, panel)
          .AddRule("CurrentFilter", TemplatesFilterPanel.CurrentFilterDataConstant, ctx => panel.GetCurrentFilter()));

        // New Category runs with the "for" row selected, and the prompt it opens is answered with
        // the name Loops.
        User.SelectRow(list, "for");
        User.Will<PromptWinForm>(prompt =>
        {
          User.Find<TextBox>(prompt, "Value").Text = "Loops";
          User.Click(prompt, "OK");
        });
        Run(new CreateCategoryActionHandler(), "New Category", Context());
        // Each top-level category is printed with the texts of its child nodes in parentheses, or
        // alone when it has none.
        Console.WriteLine("  Categories: " + string.Join(", ", categories.Nodes.Cast<TreeNode>().Select(node =>
          node.Text + (node.Nodes.Count == 0 ? "" : " (" + string.Join(", ", node.Nodes.Cast<TreeNode>().Select(tag => tag.Text)) + ")"))));

        // Single throws unless exactly one top-level node is tagged with the very category object
        // Register returned.
        categories.SelectedNode = categories.Nodes.Cast<TreeNode>().Single(node => node.Tag == javaScript);
        Run(new CreateTemplateActionHandler(), "New Template", Context());
        // Edit Template runs twice: first with whatever is selected after New Template, then with
        // "log" selected. The editors they open are listed and closed below.
        Run(new EditTemplateActionHandler(), "Edit Template", Context());
        User.SelectRow(list, "log");
        Run(new EditTemplateActionHandler(), "Edit Template", Context());
        // ToList copies the open editors first, because closing a form changes
        // Application.OpenForms, and changing it would break an enumeration still running over it.
        foreach (var editor in Application.OpenForms.OfType<TemplateEditorForm>().ToList())
        {
          Console.WriteLine("  Editor open: " + editor.Text + " = " + editor.Template.Text.Replace("\n", "\\n"));
          editor.Close();
        }

        User.SelectRow(list, "for");
        // Delete acts on the selected "for". The live templates left are then read back from the
        // store, and one with an empty shortcut is shown as (new).
        Run(new DeleteTemplatesActionHandler(), "Delete", Context());
        Console.WriteLine("  Live templates left: " +
          string.Join(", ", StoredTemplatesProvider.Instance.EnumerateTemplates(store, TemplateApplicability.Live).Select(t => t.Shortcut == "" ? "(new)" : t.Shortcut)));
      }
    }

    /// <summary>
    /// Prints whether Update reports the action available for the context, and executes it only
    /// then, with a continuation that does nothing.
    /// </summary>
    private static void Run(IExecutableAction action, string name, IDataContext context)
    {
      var available = action.Update(context, new ActionPresentation(), () => false);
      Console.WriteLine("Action " + name + ": " + (available ? "available" : "not available"));
      if (available) action.Execute(context, () => { });
    }

    /// <summary>The shell's services the templates UI uses, with the JavaScript scope category (returned).</summary>
    public static IScopeCategoryUIProvider Register(UIApplication application)
    {
      // The same category object goes into the shell's collection and is returned, so callers pass
      // it on and match it by reference.
      var javaScript = new JavaScriptScopeCategoryUIProvider();
      Shell.Instance.Register(application.Settings);
      Shell.Instance.Register(new WindowBranding());
      Shell.Instance.Register(new HelpSystem());
      Shell.Instance.Register(new StoragesLegacyHacks());
      Shell.Instance.Register(new ViewableCollection<IScopeCategoryUIProvider> { javaScript });
      return javaScript;
    }

    /// <summary>The file templates manager as the shell makes it, with a file templates support of the category.</summary>
    public static FileTemplateManagerImpl CreateFileTemplates(Lifetime lifetime, UIApplication application, IScopeCategoryUIProvider category) =>
      new FileTemplateManagerImpl(lifetime, new ActionManager(), new TemplateScopeManager(), application, new LiveTemplatesManager(),
        new ViewableCollection<IScopeCategoryUIProvider> { category }, new[] { new FileTemplatesSupport(category.MainPoint) },
        application.Settings, StoredTemplatesProvider.Instance, new ChangeManager(), new ISectionFilenameSelector[0], new BulbMenuComponent(), null);

    /// <summary>Stores a template of the kind, available in the category's default scopes.</summary>
    public static Template Add(IContextBoundSettingsStore store, IScopeCategoryUIProvider category, TemplateApplicability applicability,
      string shortcut, string description, string text)
    {
      // The flags are true, true and false, and the template carries only the one applicability
      // given.
      var template = new Template(shortcut, description, text, true, true, false, new[] { applicability });
      template.SetScopePoints(category.BuildDefaultScopes());
      // Saved into the store passed in, which is where the chooser and Explore look for templates.
      StoredTemplatesProvider.Instance.SaveTemplate(template, store);
      return template;
    }

    /// <summary>Where the caret is: a JavaScript file of ECMAScript 2015.</summary>
    public static List<ITemplateScopePoint> RealPoints() => new List<ITemplateScopePoint>
      { new InJavaScriptFile(JavaScriptLanguageLevel.EcmaScript6, JavaScriptLanguageLevel.EcmaScript6, false, false) };

    /// <summary>
    /// The simplest template context: a fixed description, which ToString also returns, so the
    /// context prints as that text.
    /// </summary>
    public sealed class Context : ITemplateContext
    {
      public Context(string description) { Description = description; }
      public string Description { get; }
      public override string ToString() => Description;
    }

    /// <summary>
    /// Its quick list is built on the scope point passed in, which CreateFileTemplates takes from
    /// the category's MainPoint.
    /// </summary>
    public sealed class FileTemplatesSupport : IFileTemplatesSupport
    {
      public FileTemplatesSupport(ITemplateScopePoint mainPoint) { QuickListSupport = new QuickListSupport(mainPoint); }
      public QuickListSupport QuickListSupport { get; }
    }
  }
}
