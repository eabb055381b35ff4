// Stand-in for the IDE's completion picker
// (JetBrains.ReSharper.Feature.Services.UI.CompletionPicker.CompletionPickerPopupDialog): a WinForms dialog asking for
// a type name (with completion). Plain: a text box bound to the typed text; no completion.
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.Interop.NativeHook;
using JetBrains.Application.UI.Components;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Application.UI.Tooltips;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Navigation.Goto.ProvidersAPI;
using JetBrains.UI.PopupLayout;

namespace JetBrains.ReSharper.Feature.Services.UI.CompletionPicker
{
  public class CompletionPickerPopupDialog : Form
  {
    /// <summary>
    /// This stub ignores every constructor argument, including the solution, so the dialog offers
    /// no completion, unlike the IDE's picker, which uses the solution to suggest type names.
    /// </summary>
    public CompletionPickerPopupDialog(IUIApplication application, ITooltipManager tooltipManager, IWindowsHookManager windowsHookManager,
      IMainWindowPopupWindowContext popupWindowContext, PopupWindowManager popupWindowManager, ISolution solution)
    {
      Text = "Choose Type";
      ClientSize = new Size(320, 64);
      StartPosition = FormStartPosition.CenterParent;
      var textBox = new TextBox { Name = "TypeName", Location = new Point(8, 8), Width = 304 };
      var ok = new Button { Name = "OK", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(156, 34) };
      var cancel = new Button { Name = "Cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(237, 34) };
      Controls.AddRange(new Control[] { textBox, ok, cancel });
      AcceptButton = ok;
      CancelButton = cancel;
      TypeChooserText.Change.Advise(Lifetime.Eternal, args => { if (textBox.Text != args.New) textBox.Text = args.New; });
      textBox.TextChanged += (sender, args) => TypeChooserText.Value = textBox.Text;
    }

    public IProperty<CompletionPickerSettings> Settings { get; } = new Property<CompletionPickerSettings>("CompletionPickerPopupDialog.Settings");
    public IProperty<string> TypeChooserText { get; } = new Property<string>("CompletionPickerPopupDialog.TypeChooserText", "");
  }
}
