// Stand-in for DevExpress XtraEditors controls (DevExpress.XtraEditors.Controls.BaseContainerValidateEditorEventArgs):
// the value an editor is about to commit, and the handler's verdict on it.
using System.ComponentModel;

namespace DevExpress.XtraEditors.Controls
{
  public class BaseContainerValidateEditorEventArgs : CancelEventArgs
  {
    public BaseContainerValidateEditorEventArgs(object value)
    {
      Value = value;
    }

    public object Value { get; set; }
    public bool Valid { get; set; } = true;
    public string ErrorText { get; set; }
  }

  public delegate void BaseContainerValidateEditorEventHandler(object sender, BaseContainerValidateEditorEventArgs e);
}
