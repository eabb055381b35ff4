/*
 * Wraps one docked, multiline, non-wrapping monospace TextBox and exposes it through Template,
 * Text and ReadOnly, while ApplyColorTheme recolours it. Template and Text both write the same
 * box, so setting Text after Template changes what is shown without touching the Template object.
 */
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.Components.Theming;
using JetBrains.Application.UI.WindowManagement;
using JetBrains.ReSharper.Feature.Services.LiveTemplates.Templates;

namespace JetBrains.ReSharper.LiveTemplates.UI
{
  /// <summary>
  /// Shows a template's text in a fixed-width font: a preview (read-only) or the text being edited. Setting
  /// <see cref="Template"/> shows that template's text (none for null).
  /// </summary>
  public class TemplateTextEditor : UserControl
  {
    private readonly TextBox myTextBox;
    private Template myTemplate;

    public TemplateTextEditor(WindowFrame windowFrame, IUIApplication environment)
    {
      Frame = windowFrame;
      myTextBox = new TextBox
      {
        Name = "TemplateText", Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both,
        WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 9)
      };
      Controls.Add(myTextBox);
    }

    public WindowFrame Frame { get; }

    public Template Template
    {
      get => myTemplate;
      set
      {
        myTemplate = value;
        // A null template, or one whose text is null, clears the box instead of leaving the
        // previous template's text.
        myTextBox.Text = value?.Text ?? "";
      }
    }

    /// <summary>
    /// Reads and writes the inner box rather than the control's own caption, so the editor form
    /// reads the edited text here.
    /// </summary>
    public override string Text
    {
      get => myTextBox.Text;
      set => myTextBox.Text = value;
    }

    public bool ReadOnly
    {
      get => myTextBox.ReadOnly;
      set => myTextBox.ReadOnly = value;
    }

    public void ApplyColorTheme(ColorTheme theme)
    {
      // Both colours come from the theme; the foreground borrows the tree view's foreground
      // colour.
      myTextBox.BackColor = theme.GetGDIColor(ThemeColor.TextBoxBackground);
      myTextBox.ForeColor = theme.GetGDIColor(ThemeColor.TreeViewForeground);
    }
  }
}
