/*
 * Runs the templates explorer's action handlers against a live filter panel hosted in a shown
 * form, with the JavaScript templates "for" and "log" stored in an application-wide settings
 * store. Select and ChooseJavaScript set the panel's list and category selection. Run builds a
 * data context exposing the panel and its current filter, calls the handler's Update, and executes
 * the handler only when Update allows. Tests then read the stored templates, quick lists, the
 * panel's controls and the open editor forms.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using CompletionAndTemplates;
using JetBrains.Application.DataContext;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.Settings;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Validation;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.QuickLists;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;
using JetBrains.ReSharper.LiveTemplates.UI.TemplateEditor;
using JetBrains.ReSharper.LiveTemplates.UI.ToolWindow;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.Controls.Dialogs;
using Xunit;
using MessageBox = JetBrains.Util.MessageBox;

namespace JetBrains.ReSharper.LiveTemplates.UI.Tests
{
  /// <summary>The templates explorer's actions on a panel of the live templates "for" and "log" (JavaScript).</summary>
  public class ExplorerActionTests : IDisposable
  {
    private readonly LifetimeDefinition myLifetime = new LifetimeDefinition();
    private readonly UIApplication myApplication = new UIApplication();
    private readonly IScopeCategoryUIProvider myJavaScript;
    private readonly IContextBoundSettingsStore myStore;
    private readonly Template myFor;
    private readonly Template myLog;
    private readonly Form myForm = new Form();
    private readonly TemplatesFilterPanel myPanel;
    private readonly ActionManager myActionManager;

    public ExplorerActionTests()
    {
      Shell.Instance.Register(myApplication.ShellLocks);
      Shell.Instance.Register(myApplication);
      myJavaScript = Templates.Register(myApplication);
      myStore = myApplication.Settings.BindToContextTransient(ContextRange.ApplicationWide);
      myFor = Templates.Add(myStore, myJavaScript, TemplateApplicability.Live, "for", "Iterate", "for ($i$) {}");
      myLog = Templates.Add(myStore, myJavaScript, TemplateApplicability.Live, "log", "Log", "console.log($value$);");
      myPanel = new TemplatesFilterPanel(myLifetime.Lifetime,
        new TemplatesExplorerParams { Applicability = TemplateApplicability.Live, InitialStore = myStore, UseQuicklist = true });
      myForm.Controls.Add(myPanel);
      myForm.Show();
      // The action manager resolves only these three component types from the function; every
      // other request gets null.
      myActionManager = new ActionManager(type => type == typeof(IWindowsHookManager) ? new WindowsHookManager()
        : type == typeof(FormValidators) ? new FormValidators() : type == typeof(IUIApplication) ? (object) myApplication : null);
    }

    public void Dispose()
    {
      // OpenForms is copied with ToList first, because closing a form removes it from the
      // collection being walked. Editors left open would outlive the test.
      foreach (var editor in System.Windows.Forms.Application.OpenForms.OfType<TemplateEditorForm>().ToList()) editor.Close();
      MessageBox.Handler = null;
      myForm.Dispose();
      myLifetime.Terminate();
    }

    private TreeView Categories => User.Find<TreeView>(myPanel, "Categories");

    private void Select(params string[] shortcuts)
    {
      // Every item is visited, so any item not named is deselected; Select() with no names clears
      // the selection.
      foreach (ListViewItem item in User.Find<ListView>(myPanel, "Templates").Items)
        item.Selected = shortcuts.Contains(item.Text);
    }

    /// <summary>
    /// Single throws unless exactly one top-level node is tagged with the JavaScript provider.
    /// </summary>
    private void ChooseJavaScript() => Categories.SelectedNode = Categories.Nodes.Cast<TreeNode>().Single(node => node.Tag == myJavaScript);

    private bool Run(IExecutableAction action)
    {
      // The context is built anew on each Run, after the test has set the selection. The filter
      // rule yields the panel's current filter through a function of the context.
      var context = myActionManager.DataContexts.CreateWithDataRules(myLifetime.Lifetime, DataRules
        .AddRule("TemplatesFilterPanel", TemplatesExplorerTabControl.TemplatesFilterPanelDataConstant, myPanel)
        .AddRule("CurrentFilter", TemplatesFilterPanel.CurrentFilterDataConstant, ctx => myPanel.GetCurrentFilter()));
      // A false Update means the action is unavailable for this context, so Run reports false
      // without executing it.
      if (!action.Update(context, new ActionPresentation(), () => false)) return false;
      action.Execute(context, () => { });
      return true;
    }

    [Fact]
    public void NewCategoryTagsTheSelectedTemplatesButNotWithAnEmptyName()
    {
      // With nothing selected, the action is unavailable.
      Assert.False(Run(new CreateCategoryActionHandler()));

      Select("for");
      var emptyNameRefused = false;
      User.Will<PromptWinForm>(prompt =>
      {
        User.Find<TextBox>(prompt, "Value").Text = "";
        // OK is read while the name is empty, and it must be disabled before the valid name is
        // entered.
        emptyNameRefused = !User.Find<Button>(prompt, "OK").Enabled;
        User.Find<TextBox>(prompt, "Value").Text = "Loops";
        User.Click(prompt, "OK");
      });
      Assert.True(Run(new CreateCategoryActionHandler()));
      Assert.True(emptyNameRefused);
      Assert.Equal(new[] { "Loops" }, myFor.Categories);
      Assert.Empty(myLog.Categories);
      Assert.Equal("Loops", Categories.SelectedNode.Text);

      Select("log");
      User.Will<PromptWinForm>(prompt => User.Click(prompt, "Cancel"));
      // Cancelling the prompt leaves log untagged.
      Run(new CreateCategoryActionHandler());
      Assert.Empty(myLog.Categories);
    }

    [Fact]
    public void NewTemplateInAScopeCategoryIsStoredWithItsDefaultsAndOpened()
    {
      // Without a scope category chosen, the action is unavailable.
      Assert.False(Run(new CreateTemplateActionHandler()));

      ChooseJavaScript();
      Assert.True(Run(new CreateTemplateActionHandler()));
      // The new template is whatever is stored besides for and log, and exactly one such template
      // must exist.
      var created = StoredTemplatesProvider.Instance.EnumerateTemplates(myStore, TemplateApplicability.Live).Except(new[] { myFor, myLog }).Single();
      Assert.Equal("$END$", created.Text);
      Assert.Equal(new[] { myJavaScript.MainPoint }, created.ScopePoints);
      Assert.Same(created, System.Windows.Forms.Application.OpenForms.OfType<TemplateEditorForm>().ToList().Single().Template);
    }

    [Fact]
    public void EditOpensOneEditorForTheSelectedTemplateWhichSavesItsChanges()
    {
      Assert.False(Run(new EditTemplateActionHandler()));

      Select("log");
      Assert.True(Run(new EditTemplateActionHandler()));
      // Running Edit twice on the same template still leaves a single editor open.
      Assert.True(Run(new EditTemplateActionHandler()));
      var editor = System.Windows.Forms.Application.OpenForms.OfType<TemplateEditorForm>().ToList().Single();
      User.Find<TextBox>(editor, "TemplateText").Text = "console.info($value$);";
      // Save writes the edited text back to the store under log's UID.
      editor.Save();
      Assert.Equal("console.info($value$);", StoredTemplatesProvider.Instance.GetTemplate(myStore, myLog.UID).Text);
    }

    [Fact]
    public void DeleteRemovesTheSelectedTemplatesOrQuickListItemsOnlyOnceConfirmed()
    {
      var questions = 0;
      var answer = DialogResult.No;
      // Counts the confirmations asked and returns the current answer, which the test changes
      // between deletions.
      MessageBox.Handler = (text, caption, buttons) =>
      {
        questions++;
        return answer;
      };
      Select("for", "log");
      // With the answer No, the action runs but both templates stay.
      Assert.True(Run(new DeleteTemplatesActionHandler()));
      Assert.Equal(2, StoredTemplatesProvider.Instance.EnumerateTemplates(myStore, TemplateApplicability.Live).Count);

      answer = DialogResult.Yes;
      Select("for");
      Run(new DeleteTemplatesActionHandler());
      Assert.Equal(new[] { myLog }, StoredTemplatesProvider.Instance.EnumerateTemplates(myStore, TemplateApplicability.Live));

      var quickList = new QuickList(myJavaScript.MainPoint.QuickListUID);
      quickList.Add(myLog);
      StoredTemplatesProvider.Instance.SaveQuickList(quickList, myStore);
      ChooseJavaScript();
      // With JavaScript chosen, the QuickList view lists log; deleting its items removes only the
      // references and keeps the template.
      foreach (ListViewItem item in User.Find<ListView>(myPanel, "QuickList").Items) item.Selected = true;
      Run(new DeleteTemplatesActionHandler());
      Assert.Empty(StoredTemplatesProvider.Instance.LoadQuickList(myStore, myJavaScript.MainPoint.QuickListUID).TemplateReferences);
      Assert.Equal(new[] { myLog }, StoredTemplatesProvider.Instance.EnumerateTemplates(myStore, TemplateApplicability.Live));
      // Three deletions were made, with one question each.
      Assert.Equal(3, questions);
    }

    [Fact]
    public void ThePanelNoLongerListsATemplateDeletedThroughTheExplorer()
    {
      MessageBox.Handler = (text, caption, buttons) => DialogResult.Yes;
      Select("for");
      Run(new DeleteTemplatesActionHandler());
      // The panel's Templates list drops the deleted row without any refresh by the test.
      Assert.Equal(new[] { "log" }, User.Find<ListView>(myPanel, "Templates").Items.Cast<ListViewItem>().Select(item => item.Text));
    }
  }
}
