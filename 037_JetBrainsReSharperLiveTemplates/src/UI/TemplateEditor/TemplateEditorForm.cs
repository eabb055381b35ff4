/*
 * Lets a user edit a template's shortcut, description and text in a window and write them back.
 * The constructor copies the three values into two text boxes and an editable TemplateTextEditor.
 * Nothing reaches the template until Save, which assigns the control values onto the same Template
 * instance, saves it to the store captured at construction, and retitles the window.
 */
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.Settings;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.WindowManagement;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Settings;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;
using JetBrains.ReSharper.Resources.Shell;

namespace JetBrains.ReSharper.LiveTemplates.UI.TemplateEditor
{
  /// <summary>
  /// The editor of a template: its shortcut, description and text. Save writes them to the template and stores it.
  /// </summary>
  public class TemplateEditorForm : Form
  {
    private readonly IContextBoundSettingsStore myStore;
    private readonly TextBox myShortcut;
    private readonly TextBox myDescription;
    private readonly TemplateTextEditor myText;

    public TemplateEditorForm(Template template, IContextBoundSettingsStore store)
    {
      Template = template;
      myStore = store;
      Text = "Edit Template " + template.Shortcut;
      ClientSize = new Size(460, 300);
      myShortcut = new TextBox { Name = "Shortcut", Text = template.Shortcut, Location = new Point(90, 8), Width = 360 };
      myDescription = new TextBox { Name = "Description", Text = template.Description, Location = new Point(90, 34), Width = 360 };
      var frame = WindowFrame.CreateDummyFrame(Shell.Instance.GetComponent<IShellLocks>());
      // TemplateTextEditor starts read-only, so ReadOnly = false is what makes the text editable;
      // setting Template loads the template's text into it.
      myText = new TemplateTextEditor(frame, Shell.Instance.TryGetComponent<IUIApplication>()) { Template = template, ReadOnly = false, Location = new Point(8, 62), Size = new Size(442, 196) };
      var save = new Button { Name = "Save", Text = "Save", Location = new Point(375, 266) };
      save.Click += (sender, args) => Save();
      Controls.AddRange(new Control[]
      {
        new Label { Text = "Shortcut:", Location = new Point(8, 11), AutoSize = true }, myShortcut,
        new Label { Text = "Description:", Location = new Point(8, 37), AutoSize = true }, myDescription, myText, save
      });
    }

    public Template Template { get; }

    public void Save()
    {
      // The edits go onto the Template passed in, not a copy, so anything else holding that
      // instance sees them.
      Template.Shortcut = myShortcut.Text;
      Template.Description = myDescription.Text;
      Template.Text = myText.Text;
      // The store is the one given to the constructor, so every save goes to that store.
      StoredTemplatesProvider.Instance.SaveTemplate(Template, myStore);
      // Rebuilt from the new shortcut; otherwise a changed shortcut would leave the old one in the
      // title.
      Text = "Edit Template " + Template.Shortcut;
    }
  }
}
