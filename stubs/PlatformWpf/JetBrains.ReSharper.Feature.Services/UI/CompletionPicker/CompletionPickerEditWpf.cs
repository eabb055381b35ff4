// Stand-in for the IDE's completion picker
// (JetBrains.ReSharper.Feature.Services.UI.CompletionPicker.CompletionPickerEditWpf): a WPF edit box that completes
// what is typed from its settings' completion model. Plain: a WPF text box whose text is the Text property; completion
// lists are kept, not shown.
using System.Windows.Controls;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.ReSharper.Feature.Services.UI.CompletionPicker
{
  public class CompletionPickerEditWpf : TextBox
  {
    protected readonly Lifetime myLifetime;

    public CompletionPickerEditWpf(CompletionPickerEditComponents components, Lifetime lifetime)
    {
      myLifetime = lifetime;
      TextChanged += (sender, args) => Text.Value = base.Text;
      Text.Change.Advise(lifetime, args =>
      {
        if (base.Text != args.New) base.Text = args.New;
      });
    }

    /// <summary>An edit box for the solution's lifetime (here, for ever).</summary>
    public CompletionPickerEditWpf(CompletionPickerEditComponents components, JetBrains.ProjectModel.ISolution solution)
      : this(components, Lifetime.Eternal)
    {
    }

    public new IProperty<string> Text { get; } = new Property<string>("CompletionPickerEditWpf.Text", "");

    public IProperty<CompletionPickerSettings> Settings { get; } = new Property<CompletionPickerSettings>("CompletionPickerEditWpf.Settings");

    /// <summary>Hides the button that shows the completion as a tree; there is none here.</summary>
    public void HideTreeButton()
    {
    }
  }
}
