// Stand-in for the IDE platform's tree grid (JetBrains.Application.UI.Controls.TreeGrid.Revised.PredefinedFilter):
// shows the rows given (every row when none is given).
using System.Collections.Generic;

namespace JetBrains.Application.UI.Controls.TreeGrid.Revised
{
  public class PredefinedFilter : IFilterDescriptor
  {
    private readonly IList<object> myRows;

    public PredefinedFilter(IList<object> rows)
    {
      myRows = rows;
    }

    public bool IsShown(object row) => myRows == null || myRows.Contains(row);
  }
}
