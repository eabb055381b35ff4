// Stand-in for the IDE's completion picker
// (JetBrains.ReSharper.Feature.Services.UI.CompletionPicker.CompletionPickerEdit): a WinForms edit box that completes
// what is typed from its settings' completion model. Plain: a text box whose text is the Text property (and the
// control's text); completion lists are kept, not shown.
using System;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;

namespace JetBrains.ReSharper.Feature.Services.UI.CompletionPicker
{
  public class CompletionPickerEdit : UserControl
  {
    public CompletionPickerEdit(CompletionPickerEditComponents components, ISolution solution)
    {
      TextBox = new TextBox {Dock = DockStyle.Fill};
      Height = TextBox.PreferredHeight;
      Controls.Add(TextBox);
      TextBox.TextChanged += (sender, args) => Text.Value = TextBox.Text;
      Text.Change.Advise(Lifetime.Eternal, args =>
      {
        if (TextBox.Text != args.New) TextBox.Text = args.New;
        base.Text = args.New;
      });
    }

    public TextBox TextBox { get; }

    public new IProperty<string> Text { get; } = new Property<string>("CompletionPickerEdit.Text", "");

    public IProperty<CompletionPickerSettings> Settings { get; } = new Property<CompletionPickerSettings>("CompletionPickerEdit.Settings");

    /// <summary>As high as its text box.</summary>
    public override Size GetPreferredSize(Size proposedSize) => new Size(Math.Max(proposedSize.Width, 150), TextBox.PreferredHeight);

    public bool AcceptsTab
    {
      get => TextBox.AcceptsTab;
      set => TextBox.AcceptsTab = value;
    }
  }
}
