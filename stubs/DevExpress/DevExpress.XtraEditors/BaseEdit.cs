// Stand-in for DevExpress XtraEditors (DevExpress.XtraEditors.BaseEdit): an in-place editor of a cell: the value it
// edits; it validates before the value is posted. Plain: a text box that holds the value.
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

    /// <summary>Whether the value may be posted; the tree list's validating handlers decide.</summary>
    public bool DoValidate() => true;
  }
}
