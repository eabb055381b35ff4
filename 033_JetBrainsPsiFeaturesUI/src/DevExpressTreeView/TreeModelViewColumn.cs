/*
 * A tree list column type with no behavior of its own.
 */
using DevExpress.XtraTreeList.Columns;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  public class TreeModelViewColumn : TreeListColumn
  {
  }
}
