// Stand-in for DevExpress XtraEditors (DevExpress.XtraEditors.BaseEdit): an in-place editor of a cell: the value it
// edits; it validates before the value is posted. Plain: a text box that holds the value.
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
  public class BaseEdit : TextBox
  {
    private object myEditValue;

    public object EditValue
    {
      get => myEditValue;
      set
      {
        myEditValue = value;
        Text = value?.ToString() ?? "";
      }
    }

    /// <summary>Whether the value may be posted: the editor's Validating handlers decide (the tree list's run when it
    /// is posted).</summary>
    public bool DoValidate()
    {
      var args = new CancelEventArgs();
      OnValidating(args);
      return !args.Cancel;
    }
  }
}
