/*
 * Exercises the template dialogs end to end. Each test stores JavaScript templates, queues the
 * user's actions on a dialog with User.Will before the call that opens it, then checks the
 * returned value, the stored settings or the files made. The constructor registers a fresh
 * application with the shared Shell, binds an application-wide settings store and routes
 * MessageBox to a handler that records each text and answers OK. Parallel runs are turned off
 * because Shell.Instance and MessageBox.Handler are process-wide and every test replaces them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CompletionAndTemplates;
using JetBrains.Application.DataContext;
using JetBrains.Application.Settings;
using JetBrains.Application.UI.Components;
using JetBrains.DocumentModel;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Builder;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.FileTemplates;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.QuickLists;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Scope;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Support;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;
using JetBrains.ReSharper.LiveTemplates.TemplateBuilder;
using JetBrains.ReSharper.LiveTemplates.UI;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.TextControl;
using JetBrains.Util;
using Xunit;
using MessageBox = JetBrains.Util.MessageBox;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JetBrains.ReSharper.LiveTemplates.UI.Tests
{
  /// <summary>The templates dialogs, with JavaScript templates of the example's kind; the user's answers are given.</summary>
  public class DialogTests : IDisposable
  {
    private readonly LifetimeDefinition myLifetime = new LifetimeDefinition();
    private readonly UIApplication myApplication = new UIApplication();
    private readonly IScopeCategoryUIProvider myJavaScript;
    private readonly IContextBoundSettingsStore myStore;
    /// <summary>
    /// Holds the texts shown through MessageBox, in order; the new-file test compares them exactly.
    /// </summary>
    private readonly List<string> myMessages = new List<string>();

    public DialogTests()
    {
      Shell.Instance.Register(myApplication.ShellLocks);
      Shell.Instance.Register(myApplication);
      myJavaScript = Templates.Register(myApplication);
      myStore = myApplication.Settings.BindToContextTransient(ContextRange.ApplicationWide);
      MessageBox.Handler = (text, caption, buttons) =>
      {
        myMessages.Add(text);
        return DialogResult.OK;
      };
    }

    public void Dispose()
    {
      // The handler is reset so a later test does not record into this instance's list.
      MessageBox.Handler = null;
      myLifetime.Terminate();
    }

    private static ListView List(Form form) => User.Find<ListView>(form, "Templates");

    /// <summary>
    /// Joins the item texts in display order, e.g. "for, log".
    /// </summary>
    private static string Rows(ListView list) => string.Join(", ", list.Items.Cast<ListViewItem>().Select(item => item.Text));

    [Fact]
    public void TheChooserListsTheTemplatesOfTheKindAndReturnsTheOneChosenOrNothingOnCancel()
    {
      Templates.Add(myStore, myJavaScript, TemplateApplicability.Live, "for", "Iterate", "for ($i$) {}");
      var log = Templates.Add(myStore, myJavaScript, TemplateApplicability.Live, "log", "Log", "console.log($value$);");
      // This is a file template, which the live chooser below must leave out; that is why rows
      // reads only "for, log".
      Templates.Add(myStore, myJavaScript, TemplateApplicability.File, "Class", "Class", "class $NAME$ {}");
      var helper = new LiveTemplatesUIHelper(myApplication);
      var selected = new List<Template>();

      string rows = null;
      User.Will<TemplateChooserDialog>(form =>
      {
        rows = Rows(List(form));
        User.SelectRow(List(form), "log");
        User.Click(form, "myOKButton");
      });
      // The callback receives the chosen template as well as the return value.
      Assert.Same(log, helper.ChooseTemplate(myStore, new QuickListSupport[0], TemplateApplicability.Live, selected.Add));
      Assert.Equal("for, log", rows);
      Assert.Equal(new[] { log }, selected);

      User.Will<TemplateChooserDialog>(form =>
      {
        User.SelectRow(List(form), "log");
        User.Click(form, "myCancelButton");
      });
      // On cancel the call returns null and does not invoke the callback, so selected still holds
      // only the first choice.
      Assert.Null(helper.ChooseTemplate(myStore, new QuickListSupport[0], TemplateApplicability.Live, selected.Add));
      Assert.Single(selected);
    }

    [Fact]
    public void TheChooserAddsTheChosenTemplateToTheQuickListAsked()
    {
      var log = Templates.Add(myStore, myJavaScript, TemplateApplicability.Live, "log", "Log", "console.log($value$);");
      var support = new QuickListSupport(myJavaScript.MainPoint);
      // An empty quick list is saved first under the main point's quick-list id; afterwards it
      // must hold exactly log's UID.
      StoredTemplatesProvider.Instance.SaveQuickList(new QuickList(support.MainPoint.QuickListUID), myStore);

      User.Will<TemplateChooserDialog>(form =>
      {
        User.SelectRow(List(form), "log");
        User.Find<CheckBox>(form, "myAddToQuicklistCheckbox").Checked = true;
        User.Click(form, "myOKButton");
      });
      new LiveTemplatesUIHelper(myApplication).ChooseTemplate(myStore, new[] { support }, TemplateApplicability.Live, t => { });

      var quickList = StoredTemplatesProvider.Instance.LoadQuickList(myStore, support.MainPoint.QuickListUID);
      Assert.Equal(new[] { log.UID }, quickList.TemplateReferences.Select(reference => reference.UID));
    }

    [Fact]
    public void TheFieldsDialogKeepsTheCheckedFieldsAndTheContextOrChangesNothingOnCancel()
    {
      // This is a local factory, because the first dialog run changes the data and the cancel case
      // needs it fresh. In "f(total + 1);", range 2 to 7 covers "total" and range 10 to 11 covers
      // "1".
      TemplateBuildingData Data() => new TemplateBuildingData(new TemplateBuilderResult(
        new Template("", "", "f(total + 1);", true, true, false, new[] { TemplateApplicability.Live }),
        new[]
        {
          new TemplateBuilderField("value", new[] { new ReplaceTextChange(new TextRange(2, 7), "$value$") }),
          new TemplateBuilderField("step", new[] { new ReplaceTextChange(new TextRange(10, 11), "$step$") })
        },
        new[] { new Templates.Context("statement") }));
      var helper = new LiveTemplatesUIHelper(myApplication);

      var data = Data();
      string preview = null;
      User.Will<FieldsSelectionDialog>(form =>
      {
        // Unchecking item 1 drops the step field, so only total is replaced, giving "f($value$ +
        // 1);".
        User.FindOfType<CheckedListBox>(form).SetItemChecked(1, false);
        preview = User.Find<TextBox>(form, "TemplateText").Text;
        User.Click(form, "myOKButton");
      });
      Assert.True(helper.SetupTemplateBuildingData(data));
      Assert.Equal("f($value$ + 1);", preview);
      Assert.Equal("f($value$ + 1);", data.TemplateBuilderResult.Template.Text);
      Assert.Equal("statement", data.TemplateBuilderResult.Template.Context.Description);

      data = Data();
      User.Will<FieldsSelectionDialog>(form => User.Click(form, "myCancelButton"));
      // Cancel returns false and leaves both the text and the absent context as they were.
      Assert.False(helper.SetupTemplateBuildingData(data));
      Assert.Equal("f(total + 1);", data.TemplateBuilderResult.Template.Text);
      Assert.Null(data.TemplateBuilderResult.Template.Context);
    }

    [Fact]
    public void ANewFileIsNamedAgainWhileItsNameIsInvalidAndIsNotMadeOnCancel()
    {
      Templates.Add(myStore, myJavaScript, TemplateApplicability.File, "Class", "Class", "class $NAME$ {}");
      var folder = Path.Combine(Path.GetTempPath(), "LiveTemplatesUITests" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      var files = Templates.CreateFileTemplates(myLifetime.Lifetime, myApplication, myJavaScript);
      var target = new ProjectFolderWithLocation(new SolutionFolder("src"), FileSystemPath.Parse(folder));
      // Each call shows the chooser and then a name prompt, and returns the created path or null.
      FileSystemPath Create() =>
        files.CreateFileFromTemplate(target, Templates.RealPoints(), (l, contexts) => contexts.CreateWithDataRules(l, new IDataRule[0]));

      User.Will<TemplateChooserDialog>(form =>
      {
        User.SelectRow(List(form), "Class");
        User.Click(form, "myOKButton");
        // The next prompt's handler is queued inside the previous one, before its OK click, so
        // each nested dialog finds its answer ready.
        User.Will<EnterNameForm>(first =>
        {
          // A name with a slash is refused with a message, and the name prompt is shown again.
          first.EntityName = "a/b.js";
          User.Click(first, "OK");
          User.Will<EnterNameForm>(second =>
          {
            second.EntityName = "Widget.js";
            User.Click(second, "OK");
          });
        });
      });
      var file = Create();
      Assert.Equal(new[] { "File name 'a/b.js' is invalid. Please try another name." }, myMessages);
      // The file holds the template text as stored, with $NAME$ left as is.
      Assert.Equal("class $NAME$ {}", File.ReadAllText(file.FullPath));
      Assert.Equal("Widget.js", file.Name);

      User.Will<TemplateChooserDialog>(form =>
      {
        User.SelectRow(List(form), "Class");
        User.Click(form, "myOKButton");
        User.Will<EnterNameForm>(name => User.Click(name, "Cancel"));
      });
      Assert.Null(Create());
      User.Will<TemplateChooserDialog>(form => User.Click(form, "myCancelButton"));
      Assert.Null(Create());
      // Both cancelled attempts made nothing, so only Widget.js is in the folder.
      Assert.Single(Directory.GetFiles(folder));
      Directory.Delete(folder, true);
    }

    [Fact]
    public void TheSurroundChooserOffersTheSurroundTemplates()
    {
      Templates.Add(myStore, myJavaScript, TemplateApplicability.Live, "log", "Log", "console.log($value$);");
      var surround = Templates.Add(myStore, myJavaScript, TemplateApplicability.Surround, "if", "Surround with if", "if ($c$) { $SELECTION$ }");
      var editor = new SimpleTextControl(myLifetime.Lifetime, new Document("total++;"), myApplication.Threading);

      string rows = null;
      User.Will<TemplateChooserDialog>(form =>
      {
        rows = Rows(List(form));
        User.SelectRow(List(form), "if");
        User.Click(form, "myOKButton");
      });
      // Only the surround template "if" is offered; the live "log" is not listed.
      Assert.Same(surround, new WinFormsSurroundChooseTemplateByDialogProvider().ChooseTemplateByDialog(editor, Templates.RealPoints()));
      Assert.Equal("if", rows);
    }
  }
}
