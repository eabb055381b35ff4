// Stand-in for the IDE platform's WinForms text control (JetBrains.TextControl.WinFormsImpl.TextControlImpl): an editor
// of a document shown as a WinForms control, with its default text attributes. Plain: a read-only text box showing the
// document's text.
using System.Windows.Forms;
using JetBrains.DocumentModel;
using JetBrains.Lifetimes;
using JetBrains.TextControl.DocumentMarkup;

namespace JetBrains.TextControl.WinFormsImpl
{
  public class TextControlImpl : IWinFormTextControl
  {
    private readonly LifetimeDefinition myLifetime = new LifetimeDefinition();

    public TextControlImpl(CreateWinFormsTextControlParams parameters)
    {
      Document = parameters.Document;
      ContentControl = new TextBox {Multiline = true, ReadOnly = parameters.ReadOnly};
    }

    public IDocument Document { get; }
    public Lifetime Lifetime => myLifetime.Lifetime;
    public Control ContentControl { get; }
    public TextAttributes DefaultAttributes { get; } = new TextAttributes();

    public void Dispose()
    {
      myLifetime.Terminate();
      ContentControl.Dispose();
    }
  }
}
