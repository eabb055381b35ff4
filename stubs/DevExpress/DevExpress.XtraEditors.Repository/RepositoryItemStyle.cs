// Stand-in for DevExpress XtraEditors repositories (DevExpress.XtraEditors.Repository): how an editor's cells look: the
// alignment of the text and which settings are in use.
using DevExpress.Utils;

namespace DevExpress.XtraEditors.Repository
{
  public class RepositoryItemStyle
  {
    public HorzAlignment HAlignment { get; set; }
    public StyleOptions Options { get; set; }
    public System.Drawing.Color ForeColor { get; set; }
    public System.Drawing.Color BackColor { get; set; }
  }
}
