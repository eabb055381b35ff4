// Stand-in for the IDE platform's WinForms text control (JetBrains.TextControl.WinFormsImpl.TextControlImpl): an editor
// of a document shown as a WinForms control, with its default text attributes. Plain: a SimpleTextControl whose control
// is a text box showing the document's text.
using System.Windows.Forms;
using JetBrains.Application.Threading;
using JetBrains.Lifetimes;
using JetBrains.TextControl.DocumentMarkup;

namespace JetBrains.TextControl.WinFormsImpl
{
  public class TextControlImpl : SimpleTextControl, IWinFormTextControl
  {
    public TextControlImpl(CreateWinFormsTextControlParams parameters)
      : base(Lifetime.Eternal, parameters.Document, parameters.Frame?.Threading ?? new ShellThreading())
    {
      ContentControl = new TextBox {Multiline = true, ReadOnly = parameters.ReadOnly, Text = parameters.Document.GetText()};
    }

    public new Control ContentControl { get; }
    public TextAttributes DefaultAttributes { get; } = new TextAttributes();

    public new void Dispose()
    {
      base.Dispose();
      ContentControl.Dispose();
    }
  }
}
