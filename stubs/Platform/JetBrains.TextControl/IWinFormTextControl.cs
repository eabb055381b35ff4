// Stand-in for the IDE platform's text controls (JetBrains.TextControl.IWinFormTextControl): a text control shown as a
// WinForms control, which can be disposed.
using System;
using System.Windows.Forms;

namespace JetBrains.TextControl
{
  public interface IWinFormTextControl : ITextControl, IDisposable
  {
    Control ContentControl { get; }
  }
}
